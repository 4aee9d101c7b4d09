/*
 * Asks the user to confirm a list report and, on confirmation, downloads it for the session's
 * current workbook and opens the saved file. RequestListReportAsync shows the warning dialog over
 * Excel's window. During the download it shows a loading indication on the given ribbon button,
 * then hands the file path from ListReport to the start service.
 */
using System.IO;
using System.Resources;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using BellaTro.Ribbon.Session;
using BellaTro.Ribbon.Shared.Helpers;
using AddinExpress.MSO;

namespace BellaTro.Ribbon {
    internal class Reporter {
        private Workbook _workbook;
        private SessionManager _sessionManager;
        private LoadingIndication _loadingIndication;
        private ADXRibbonButton _ribbonButton;
        private IStartService _startService = new StartService();

        public Reporter(SessionManager sessionManager, LoadingIndication loadingIndication, ADXRibbonButton ribbonButton) {
            _loadingIndication = loadingIndication;
            _sessionManager = sessionManager;
            // Captured once, so a request uses the workbook that was current when this Reporter
            // was built, not when the button is pressed.
            _workbook = _sessionManager.CurrentWorkbook;
            _ribbonButton = ribbonButton;
        }

        public async Task<bool> RequestListReportAsync(string mode) {
            var excelHandle = (System.IntPtr)AddinModule.CurrentInstance.ExcelApp.Hwnd;
            var excelWindow = new MyWinApiWindow(excelHandle);

            var warningForm = new WarningForm();
            var result = warningForm.ShowDialog(excelWindow);

            if (result == DialogResult.OK) {
                _loadingIndication.Start(_ribbonButton, "Downloading…");
                // The indication stops also when the download throws.
                try {
                    var workbookState = _sessionManager.GetOrCreateWorkbookState(_workbook);
                    var workbookId = workbookState.Id;

                    var report = new ListReport(mode, workbookId);
                    var reportPath = await report.CreateAsync();
                    if (File.Exists(reportPath)) { _startService.StartProcess(reportPath); }
                } finally {
                    _loadingIndication.Stop();
                }
                // True means the user confirmed, not that a file was opened: a missing file still
                // returns true.
                return true;
            }

            return false;
        }
    }
}
