/*
 * Shows or hides a browser task pane in Excel. If the pane is visible and already on the requested
 * section, a toggle hides it. Otherwise it builds a URL from the current workbook's state id and
 * the user's token, loads that URL into the pane and shows it.
 */
using AddinExpress.Extensions;
using Microsoft.Office.Interop.Excel;
using BellaTro.Ribbon.Session;
using BellaTro.Ribbon.WorkbookAnalysis;

namespace BellaTro.Ribbon.BrowserWindow
{
    internal class Browser
    {
        private readonly AddinExpress.XL.ADXExcelTaskPanesCollectionItem _browserTaskPaneItem = AddinModule.CurrentInstance.BrowserTaskPaneCollectionItem;

        private User _user = AddinModule.CurrentInstance.User;

        private BrowserTaskPane BrowserTaskPane
        {
            // Reuses the existing pane instance and creates one only when there is none yet.
            get => (BrowserTaskPane) (_browserTaskPaneItem.TaskPaneInstance ??
                                      _browserTaskPaneItem.CreateTaskPaneInstance());
        }

        public void Toggle(RalbevelAppSection ralbevelAppSection, SessionManager sessionManager)
        {
            // A visible pane that is asked for a different section is reloaded instead of hidden.
            if (BrowserTaskPane.Visible && !BrowserTaskPane.IsRequestForNewRalbevelAppSection(ralbevelAppSection))
            {
                BrowserTaskPane.Hide();
            }
            else
            {
                LoadAndShow(ralbevelAppSection, sessionManager);
            }
        }

        private void LoadAndShow(RalbevelAppSection ralbevelAppSection, SessionManager sessionManager)
        {
            var workbook = sessionManager.CurrentWorkbook;
            var workbookState = sessionManager.GetOrCreateWorkbookState(workbook);
            var code = workbookState.Id;

            var url = new UrlHelper(ralbevelAppSection).GetUrl(code, _user.Token);

            BrowserTaskPane.LoadUrl(ralbevelAppSection, url);

            BrowserTaskPane.Display();
        }
    }
}
