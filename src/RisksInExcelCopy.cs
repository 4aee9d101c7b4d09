using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using BellaTro.Ribbon.Session;
using BellaTro.Ribbon.Shared.Functions.ListAnalysis;
using System.ComponentModel;
using System.Threading.Tasks;
using AddinExpress.MSO;
using Application = Microsoft.Office.Interop.Excel.Application;

namespace BellaTro.Ribbon
{
    // Separated class that implements the test that the user did not reject the button (IF- statement) and next opens downloaded document.
    // This behaviour is kept out of the Execution of the button, to see whether it can be tested.
    internal class RisksInExcelCopy
    {
        private SessionManager _sessionManager;
        private LoadingIndication _loadingIndication;
        private ADXRibbonButton _ribbonButton;

        public RisksInExcelCopy(SessionManager sessionManager, LoadingIndication loadingIndication, ADXRibbonButton ribbonButton)
        {
            _sessionManager = sessionManager;
            _loadingIndication = loadingIndication;
            _ribbonButton = ribbonButton;
        }

        public void AskUserToDownload(Workbook workbook)
        {
            // The Excel main window handle is wrapped so the warning dialog is modal to Excel and
            // stays in front of it.
            System.IntPtr excelAppHwnd = (System.IntPtr) AddinModule.CurrentInstance.ExcelApp.Hwnd;
            var myWindow = new MyWinApiWindow(excelAppHwnd);

            DialogResult result;
            using (WarningForm form = new WarningForm())
            {
                result = form.ShowDialog(myWindow);
            }
            if (result == DialogResult.OK)
            {
                _loadingIndication.Start(_ribbonButton, "Downloading…");
                // The workbook id is handed over through a static field, so it must be set before
                // the background request starts and is shared by every request.
                Shared.Functions.ListAnalysis.RiskOverviewController.WorkbookId = _sessionManager.GetOrCreateWorkbookState(workbook).Id;
                // ShowWorkbook runs when the background worker completes, whether or not the
                // download succeeded.
                Shared.Functions.ListAnalysis.RiskOverviewController.GetRiskOverview(ShowWorkbook, workbook);
            }
        }

        /// <summary>
        /// Runs after the download finishes; it stops the indicator and then, after a successful
        /// download, starts the open action the handler stored for it.
        /// </summary>
        private void ShowWorkbook(object sender, RunWorkerCompletedEventArgs e)
        {
            _loadingIndication.Stop();
            // A failed or cancelled download opens nothing: the stored action would be an older
            // file's.
            if (e.Error != null || e.Cancelled || !(e.Result is bool success && success)) return;
            Task.Run(() => Shared.Functions.SessionController.StartProcessAction());
        }
    }
}
