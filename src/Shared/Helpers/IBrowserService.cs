/*
 * Contract for preparing a browser from a URI string.
 */
namespace BellaTro.Ribbon.Shared.Helpers
{
    public interface IBrowserService
    {
        void SetupBrowser(string uri);
    }
}
