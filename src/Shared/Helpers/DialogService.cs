/*
 * Provides two IDialogService implementations: one shows the message in a message box, the other
 * writes it to the NLog debug log.
 */
namespace BellaTro.Ribbon.Shared.Helpers
{
	using Authentication.AadAuthenticationService;
	using System.Windows.Forms;
	using System.Diagnostics;
	using NLog;

	public class DialogService : IDialogService
    {
        public void ShowMessage(string message)
		{
			// Only the exact empty string is skipped; any other value reaches MessageBox.Show.
			if (message != string.Empty)
			{
				MessageBox.Show(message, "BellaTro Ribbon");
			}
		}
    }

	internal class DialogServiceLogger : IDialogService
	{
		static readonly Logger MyLogger = LogManager.GetCurrentClassLogger();

		public void ShowMessage(string message)
		{
			MyLogger.Debug(message);
		}
	}
}
