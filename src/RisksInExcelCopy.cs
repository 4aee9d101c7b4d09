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

            WarningForm form = new WarningForm();
            var result = form.ShowDialog(myWindow);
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
        /// Runs after the download finishes; it stops the indicator and then starts whatever open
        /// action the handler last stored.
        /// </summary>
        private void ShowWorkbook(object sender, RunWorkerCompletedEventArgs e)
        {
            _loadingIndication.Stop();
            // If no download has set an open action yet, this runs whatever action was stored
            // before, so a failed download can reopen an older file.
            Task.Run(() => Shared.Functions.SessionController.StartProcessAction());
        }
    }
}
