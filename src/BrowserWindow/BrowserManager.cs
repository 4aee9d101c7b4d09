/*
 * Shows, switches or hides the browser task pane for one app section. Toggle either hides the pane
 * or calls TryLoadAndShow, which logs and swallows any failure, so callers never see an exception.
 * LoadAndShow first awaits a token off the UI thread, then does all workbook and pane work inside
 * one synchronous Dispatcher.Invoke. The workbook state's Id and the token are both built into the
 * loaded URL.
 */
using System.Threading.Tasks;
using NLog;
using BellaTro.Ribbon.ExtensionMethods;
using BellaTro.Ribbon.Session;

namespace BellaTro.Ribbon.BrowserWindow
{
    internal class BrowserManager
    {
        private static readonly AddinModule AddinModule = BellaTro.Ribbon.AddinModule.CurrentInstance;
        private static readonly Logger MyLogger = LogManager.GetCurrentClassLogger();
        private readonly AddinExpress.XL.ADXExcelTaskPanesCollectionItem _browserTaskPaneItem = AddinModule.BrowserTaskPaneCollectionItem;

        /// <summary>
        /// Every read goes through GetInstanceOrCreate, so the pane is created on first use rather
        /// than held in a field.
        /// </summary>
        private BrowserTaskPane BrowserTaskPane => _browserTaskPaneItem.GetInstanceOrCreate<BrowserTaskPane>();

        public void Hide()
        {
            if (BrowserTaskPane.Visible)
            {
                MyLogger.Trace($"{nameof(BrowserTaskPane)}.{nameof(Hide)}");
                BrowserTaskPane.Hide();
            }
        }
        
        public async Task Toggle(RalbevelAppSection ralbevelAppSection)
        {
            // A visible pane is hidden only when the same section is asked for again; a visible
            // pane showing another section is reloaded instead.
            if (BrowserTaskPane.Visible && !BrowserTaskPane.IsRequestForNewRalbevelAppSection(ralbevelAppSection))
            {
                MyLogger.Trace($"{nameof(BrowserTaskPane)}.{nameof(Hide)}");
                BrowserTaskPane.Hide();
            }
            else
            {
                await TryLoadAndShow(ralbevelAppSection).ConfigureAwait(false);
            }
        }

        private async Task LoadAndShow(RalbevelAppSection ralbevelAppSection)
        {
            MyLogger.Trace($"{nameof(BrowserManager)}.{nameof(LoadAndShow)}({ralbevelAppSection})");
            // Since the urls contain the OIDC token, we need to request that.
            string token = await AddinModule.UserManager.GetTokenAsync().ConfigureAwait(false);
            // With no token the pane is left exactly as it was, visible or not.
            if (string.IsNullOrEmpty(token))
            {
                return; // User is not logged in.
            }

            // The token may have come back on a pool thread, so Excel and the pane are used on
            // Excel's UI thread.
            AddinModule.Dispatcher.Invoke(() =>
            {
                var workbook = AddinModule.SessionManager.CurrentWorkbook;
                WorkbookState state = AddinModule.SessionManager.GetOrCreateWorkbookState(workbook);
                var workbookId = state.Id;
                var url = new UrlHelper(ralbevelAppSection).GetUrl(workbookId, token);
                // The pane is displayed before the URL is loaded into it.
                BrowserTaskPane.Display();
                BrowserTaskPane.LoadUrl(ralbevelAppSection, url);
            });
        }

        private async Task TryLoadAndShow(RalbevelAppSection ralbevelAppSection)
        {
            try
            {
                await LoadAndShow(ralbevelAppSection).ConfigureAwait(false);
            }
            catch (System.Exception e)
            {
                MyLogger.Error(e, $"{nameof(BrowserManager)}.{nameof(TryLoadAndShow)} {e.Message}");
            }
        }
    }
}
