using System.Threading;

using BellaTro.Ribbon.Shared.Helpers;

namespace BellaTro.Ribbon.Shared.Functions.InteractiveRisks
{
    /// <summary>
    /// This class opens a browser with the risks of the workbook.
    /// </summary>
    class RisksHandler
    {
        public bool Success { get; set; }

        private IBrowserService BrowserService { get; }

        public RisksHandler(string token, IBrowserService browserService)
        {
            this.BrowserService = browserService;
            this.OpenWorkbook(token);
        }

        /// <summary>
        /// Open a browser at the risks page for the workbook
        /// </summary>
        private void OpenWorkbook(string token)
        {
            var uri = new RalbevelUriBuilder(token).RisksForWorkbookId(SessionController.GetWorkbookId());

            // The browser is set up on its own STA thread, and the constructor returns without
            // waiting for it.
            var thread = new Thread(() =>
            {
                this.BrowserService.SetupBrowser(uri);
            });

            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            // Success becomes true once the thread has started, not when the risks page has
            // loaded.
            Success = true;
        }
    }
}
