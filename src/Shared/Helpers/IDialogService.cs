/*
 * Contract for showing a text message to the user.
 */
namespace BellaTro.Ribbon.Shared.Helpers
{
    public interface IDialogService
    {
        void ShowMessage(string message);

    }
}
