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
                // SpecialCells throws instead of returning an empty range when no cell matches.
                // Callers must therefore handle null.
                return limitRange.SpecialCells(Excel.XlCellType.xlCellTypeFormulas);
            }
            catch
            {
                // There are no cells with a formula.
                return null;
            }
        }

        /// <summary>
        /// Reads what the sheet's protection allows and returns an action that protects the sheet
        /// again, without a password, allowing the same. Protect without arguments would allow
        /// none of it.
        /// </summary>
        public static Action CaptureProtectionOptions(this Excel.Worksheet sheet)
        {
            // The values are copied now, so the returned action reapplies them even after the
            // sheet's protection has changed or been removed.
            var allowed = sheet.Protection;
            bool drawingObjects = sheet.ProtectDrawingObjects, scenarios = sheet.ProtectScenarios,
                formattingCells = allowed.AllowFormattingCells, formattingColumns = allowed.AllowFormattingColumns,
                formattingRows = allowed.AllowFormattingRows, insertingColumns = allowed.AllowInsertingColumns,
                insertingRows = allowed.AllowInsertingRows, insertingHyperlinks = allowed.AllowInsertingHyperlinks,
                deletingColumns = allowed.AllowDeletingColumns, deletingRows = allowed.AllowDeletingRows,
                sorting = allowed.AllowSorting, filtering = allowed.AllowFiltering, usingPivotTables = allowed.AllowUsingPivotTables;
            // Contents is always protected, whatever the sheet had before.
            return () => sheet.Protect(DrawingObjects: drawingObjects, Contents: true, Scenarios: scenarios,
                AllowFormattingCells: formattingCells, AllowFormattingColumns: formattingColumns,
                AllowFormattingRows: formattingRows, AllowInsertingColumns: insertingColumns,
                AllowInsertingRows: insertingRows, AllowInsertingHyperlinks: insertingHyperlinks,
                AllowDeletingColumns: deletingColumns, AllowDeletingRows: deletingRows, AllowSorting: sorting,
                AllowFiltering: filtering, AllowUsingPivotTables: usingPivotTables);
        }

        /// <summary>
        /// Returns A1 through the further of the used range's last cell and the active window's
        /// last visible cell, grown by additionalRowsAndColumns. For example, used range B2:D10,
        /// visible up to L30 and 2 extra give A1:N32.
        /// </summary>
        public static Excel.Range UsedRangeFromA1(this Excel.Worksheet sheet, int additionalRowsAndColumns = 0)
        {
            // The sheet's used range.
            var usedRange = sheet.UsedRange;

            // The bottom right visible cell.
            var range = AddinModule.CurrentInstance.ExcelApp.ActiveWindow.VisibleRange;
            // The row and column counts are taken inside the visible block, so this is its bottom
            // right cell.
            var visibleRangeBottomRight = (Excel.Range) range.Cells[range.Rows.Count, range.Columns.Count];

            // The range between A1 and the higher bottom right between the sheet's used range and what's visible.
            int endRow = Math.Max(usedRange.Row + usedRange.Rows.Count - 1, visibleRangeBottomRight.Row) + additionalRowsAndColumns;
            int endColumn = Math.Max(usedRange.Column + usedRange.Columns.Count - 1, visibleRangeBottomRight.Column) + additionalRowsAndColumns;
            var bottomRight = (Excel.Range) sheet.Cells.Cells[endRow, endColumn];
            // Cells indexes start at 1, so [1, 1] is A1.
            var topLeft = (Excel.Range) sheet.Cells.Cells[1, 1];
            return sheet.Range[topLeft, bottomRight];
        }
    }
}
