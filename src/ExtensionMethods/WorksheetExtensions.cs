using System;
using Excel = Microsoft.Office.Interop.Excel;

namespace BellaTro.Ribbon.ExtensionMethods
{
    internal static class WorksheetExtensions
    {
        /*
             * Return all the cells with a formula from within the limitRange.
             * If no limitRange is given, all cells of the sheet are used.
             */
        public static Excel.Range GetFormulaCells(this Excel.Worksheet sheet, Excel.Range limitRange = null)
        {
            try
            {
                if (limitRange == null)
                {
                    limitRange = sheet.Cells;
                }
                return limitRange.SpecialCells(Excel.XlCellType.xlCellTypeFormulas);
            }
            catch
            {
                // There are no cells with a formula.
                return null;
            }
        }

        public static Excel.Range UsedRangeFromA1(this Excel.Worksheet sheet, int additionalRowsAndColumns = 0)
        {
            // The sheet's used range.
            var usedRange = sheet.UsedRange;

            // The bottom right visible cell.
            var range = AddinModule.CurrentInstance.ExcelApp.ActiveWindow.VisibleRange;
            var visibleRangeBottomRight = (Excel.Range) range.Cells[range.Rows.Count, range.Columns.Count];

            // The range between A1 and the higher bottom right between the sheet's used range and what's visible.
            int endRow = Math.Max(usedRange.Rows.Count, visibleRangeBottomRight.Row) + additionalRowsAndColumns;
            int endColumn = Math.Max(usedRange.Columns.Count, visibleRangeBottomRight.Column) + additionalRowsAndColumns;
            var bottomRight = (Excel.Range) usedRange.Cells[endRow, endColumn];
            var topLeft = (Excel.Range) sheet.Cells.Cells[1, 1];
            return sheet.Range[topLeft, bottomRight];
        }
    }
}
