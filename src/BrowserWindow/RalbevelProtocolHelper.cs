using System;
using Microsoft.Office.Interop.Excel;
using NLog;

namespace BellaTro.Ribbon.BrowserWindow
{
    /// <summary>
    /// Follows a dashboard link to a cell: activates the workbook and the sheet and selects the range.
    /// </summary>
    internal static class RalbevelProtocolHelper
    {
        private static readonly Logger MyLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Called on a browser thread, so the work runs on Excel's thread through the add-in's
        /// dispatcher. A workbook, sheet or range that is not there is only logged.
        /// </summary>
        public static void GotoCell(string filename, string worksheetName, string range)
        {
            AddinModule.CurrentInstance.Dispatcher.Invoke(() =>
            {
                try
                {
                    var workbook = AddinModule.CurrentInstance.ExcelApp.Workbooks[filename];
                    workbook.Activate();
                    var sheet = (Worksheet)workbook.Worksheets[worksheetName];
                    sheet.Activate();
                    sheet.Range[range].Select();
                }
                catch (Exception e)
                {
                    MyLogger.Warn(e, $"GotoCell {filename}/{worksheetName}/{range}: {e.Message}");
                }
            });
        }
    }
}
