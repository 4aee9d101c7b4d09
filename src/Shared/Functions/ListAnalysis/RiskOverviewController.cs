/*
 * Starts a background download of the risk list for a workbook. It records the workbook and,
 * unless the shared worker is already busy, wires GenerateRiskOverview and the caller's completion
 * handler and runs the worker. GenerateRiskOverview builds a ListAnalysisHandler in "Risks" mode
 * with the current access token and WorkbookId, then returns that handler's Success flag in
 * e.Result.
 */
using System.ComponentModel;
using Microsoft.Office.Interop.Excel;
using BellaTro.Ribbon.Shared.Functions.Authentication;
using BellaTro.Ribbon.Shared.Helpers;
using Workbook = Microsoft.Office.Interop.Excel.Workbook;

namespace BellaTro.Ribbon.Shared.Functions.ListAnalysis
{
    // This class is the extension for getting the Formula overview
    public class RiskOverviewController : SessionController
    {
        /// <summary>
        /// Must be set before GetRiskOverview; RisksInExcelCopy sets it from the workbook's state.
        /// </summary>
        public static string WorkbookId;
        public static void GetRiskOverview(System.ComponentModel.RunWorkerCompletedEventHandler method, Workbook workbook)
        {
            ActiveWorkbook = workbook;
            // A busy worker drops the request, so the caller's completion handler is never called.
            if (Worker.IsBusy)
            {
                return;
            }
            ResetBackgroundWorker();
            Worker.DoWork += GenerateRiskOverview;
            Worker.RunWorkerCompleted += method;
            Worker.RunWorkerAsync();
            Timer.Start();
        }

        private static void GenerateRiskOverview(object source, DoWorkEventArgs e) { e.Result = new ListAnalysisHandler(ManageUserController.AccessToken, "Risks", WorkbookId, new DialogServiceLogger(), new StartService()).Success; }
    }
}
