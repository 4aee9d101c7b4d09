/*
 * Generates a PDF report of a workbook on the session's shared background worker; the Summary and
 * Detailed methods only fix the report type passed to GetReport. The type travels as the worker
 * argument to GeneratePdf, whose PdfHandler Success flag becomes the result seen by the caller's
 * completion handler.
 */
using BellaTro.Ribbon.Shared.Helpers;
using BellaTro.Ribbon.Shared.User;
using System.ComponentModel;
using System.Threading;
using Microsoft.Office.Interop.Excel;

namespace BellaTro.Ribbon.Shared.Functions.Report
{
    public class ReportController : SessionController
    {
        public static void GetSummaryReport(RunWorkerCompletedEventHandler method, Workbook workbook)
        {
            GetReport(method, workbook, "Summary");
        }

        public static void GetDetailedReport(RunWorkerCompletedEventHandler method, Workbook workbook)
        {
            GetReport(method, workbook, "Detailed");
        }

        public static void GetReport(RunWorkerCompletedEventHandler method, Workbook workbook, string reportType)
        {
            ActiveWorkbook = workbook;

            // Do not start a worker if any worker is busy
            if (Worker.IsBusy)
            {
                // A busy worker means this request is dropped and the caller's handler is never
                // called.
                return;
            }

            ResetBackgroundWorker();
            Worker.DoWork += GeneratePdf;
            Worker.RunWorkerCompleted += method;
            Worker.RunWorkerAsync(reportType);
            Timer.Start();
        }

        private static void GeneratePdf(object source, DoWorkEventArgs e)
        {
            var reportType = (string)e.Argument;
            e.Result = new PdfHandler(AddinModule.CurrentInstance._user.Token, reportType, new DialogService(), new StartService()).Success;
        }
    }
}
