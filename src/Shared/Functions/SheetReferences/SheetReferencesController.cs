/*
 * Starts a background run for a workbook on SessionController's shared worker and timer, and calls
 * the caller's completion handler when the run ends; the type is marked obsolete.
 */
namespace BellaTro.Ribbon.Shared.Functions.SheetReferences
{
    using System;
    using System.ComponentModel;
    using Excel = Microsoft.Office.Interop.Excel;

    [Obsolete]
    public class SheetReferencesController : SessionController
    {
        /// <summary>
        /// The workbook becomes ActiveWorkbook even when the worker is busy, but in that case
        /// nothing is started and the handler is not attached. Otherwise the worker is reset before
        /// handlers are attached, so only this call's handlers run.
        /// </summary>
        public static void GetAnalyzedWorkbook(RunWorkerCompletedEventHandler method, Excel.Workbook workbook)
        {
            ActiveWorkbook = workbook;

            if (Worker.IsBusy) return;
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
