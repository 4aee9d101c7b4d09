using System.IO;

namespace BellaTro.Ribbon.Shared.Functions.Authentication
{
	/// <summary>
	///     Handles removal of credentials on logout.
	/// </summary>
	public class LogoutHandler
	{
		/// <summary>
		/// Creating an instance deletes the credentials at once; there is no separate call.
		/// </summary>
		public LogoutHandler()
		{
			RemoveCredentials();
		}

		public bool Success { get; set; }

		/// <summary>
		///     Removes any credentials that might exists.
		/// </summary>
		private void RemoveCredentials()
		{
			var path = FileData.GetCredentialsPath();
			if (File.Exists(path))
			{
				File.Delete(path);
			}

			// True whenever no exception occurred, including when no file existed.
			Success = true;
		}
	}
}
