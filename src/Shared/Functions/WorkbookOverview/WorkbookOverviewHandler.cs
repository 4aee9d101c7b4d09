using System.Threading;

using BellaTro.Ribbon.Shared.Helpers;

namespace BellaTro.Ribbon.Shared.Functions.WorkbookOverview
{
    /// <summary>
    /// This class opens a browser with the overview of the workbook.
    /// </summary>
    class WorkbookOverviewHandler
    {
        public bool Success { get; set; }

        private IBrowserService BrowserService { get; }

        public WorkbookOverviewHandler(string token, IBrowserService browserService)
        {
            this.BrowserService = browserService;
            this.OpenWorkbook(token);
        }

        /// <summary>
        /// Open a browser at the visualization page for the workbook
        /// </summary>
        private void OpenWorkbook(string token)
        {
            // The workbook id is read from SessionController, not passed in.
            var uri = new RalbevelUriBuilder(token).VisualizeForWorkbookId(SessionController.GetWorkbookId());


            // The browser is set up on its own thread, which must be STA. The constructor returns
            // without waiting for that thread.
            var thread = new Thread(() =>
            {
                this.BrowserService.SetupBrowser(uri);
            });

            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            // Success becomes true once the thread has started, not when the browser has loaded.
            Success = true;
        }
    }
}
