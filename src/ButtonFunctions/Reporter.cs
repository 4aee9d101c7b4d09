/*
 * Runs the list report download behind a ribbon button. After the user confirms a warning dialog,
 * it shows the loading animation on the button, asks ListReport for the export of the session's
 * current workbook and opens the saved file. The workbook is taken from the session manager when
 * the Reporter is built, not when the request runs.
 */
using AddinExpress.MSO;
using Microsoft.Office.Interop.Excel;
using BellaTro.Ribbon.Session;
using System;
using System.Threading.Tasks;
using Workbook = Microsoft.Office.Interop.Excel.Workbook;

namespace BellaTro.Ribbon.ButtonFunctions
{
	internal class Reporter
	{
		private readonly Workbook _workbook;
		private readonly SessionManager _sessionManager;

        private readonly LoadingIndication _loadingIndication;
        private readonly ADXRibbonButton _ribbonButton;

		public Reporter(SessionManager sessionManager, LoadingIndication loadingIndication, ADXRibbonButton ribbonButton)
		{
		    _loadingIndication = loadingIndication;
            _sessionManager = sessionManager;
            _workbook = _sessionManager.CurrentWorkbook;
			_ribbonButton = ribbonButton;
            
		}

		public async Task<bool> RequestListReportAsync(string mode)
		{
            // The warning dialog is owned by Excel's main window, wrapped from its handle, so it
            // opens modal over Excel.
            var excelHandle = new IntPtr(AddinModule.CurrentInstance.ExcelApp.Hwnd);
            var excelWindow = new MyWinApiWindow(excelHandle);

            System.Windows.Forms.DialogResult result;
            using (var warningForm = new WarningForm())
            {
                result = warningForm.ShowDialog(excelWindow);
            }
		    // Declining the warning returns false before any animation or network call.
		    if (result != System.Windows.Forms.DialogResult.OK) return false;

            _loadingIndication.Start(_ribbonButton, "Downloading…");

            // The indication stops also when the download throws.
            try
            {
                var workbookState = _sessionManager.GetOrCreateWorkbookState(_workbook);
                var workbookId = workbookState.Id;

                var report = new ListReport(mode, workbookId);
                // ConfigureAwait(false) lets the rest, including Stop in the finally block, run
                // off the calling context.
                var reportPath = await report.CreateAsync().ConfigureAwait(false);
                // The file is opened only if it exists, and a completed download returns true
                // either way; a thrown error passes through the finally block and leaves without a
                // result.
                if (System.IO.File.Exists(reportPath))
                {
                    System.Diagnostics.Process.Start(reportPath);
                }
            }
            finally
            {
                _loadingIndication.Stop();
            }

            return true;
		}
	}
}
