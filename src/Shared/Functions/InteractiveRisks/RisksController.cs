/*
 * Records the workbook as the session's active one and, if the shared worker is idle, runs
 * OpenAnalyzedWorkbook in the background with the caller's handler attached for completion, then
 * starts the shared timer.
 */
using BellaTro.Ribbon.Shared.Helpers;
using System.ComponentModel;
using System.Threading;

using Microsoft.Office.Interop.Excel;

namespace BellaTro.Ribbon.Shared.Functions.InteractiveRisks
{
    [System.Obsolete]
    public class RisksController : SessionController
    {
        public static void GetAnalyzedWorkbook(RunWorkerCompletedEventHandler method, Workbook workbook)
        {
            ActiveWorkbook = workbook;

            // Do not start a worker if any worker is busy
            if (Worker.IsBusy)
            {
                // The caller's handler is never attached on this path, so it gets no callback for
                // this request.
                return;
            }

            ResetBackgroundWorker();
            Worker.DoWork += OpenAnalyzedWorkbook;
            Worker.RunWorkerCompleted += method;
            Worker.RunWorkerAsync();
            Timer.Start();
        }

        private static void OpenAnalyzedWorkbook(object source, DoWorkEventArgs e)
        {
        }
    }
}
