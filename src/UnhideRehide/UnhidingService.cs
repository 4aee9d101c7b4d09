/*
 * Reveals everything hidden in an Excel workbook and can later hide it again. UnhideEverything
 * makes every worksheet visible and notes which were hidden or very hidden. It then shows each
 * hidden run of rows and columns in each sheet's used range and remembers each range it revealed.
 * RehideUnhidden hides those ranges and sheets again and forgets the workbook. One dictionary
 * entry per workbook holds these records, and its presence is the "unhidden" flag. Both operations
 * run with screen updating off and a wait cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;

namespace BellaTro.Ribbon.UnhideRehide
{
    internal class UnhidingService : IDisposable
    {
        /// <summary>
        /// An entry exists only between UnhideEverything and RehideUnhidden for that workbook.
        /// </summary>
        private readonly Dictionary<Workbook, HiddenObjects> _hiddenObjects = new Dictionary<Workbook, HiddenObjects>();

        /// <summary>Forgets what was recorded; the workbooks stay as they are.</summary>
        public void Dispose()
        {
            _hiddenObjects.Clear();
        }

        public bool IsInUnhiddenState(Workbook workbook)
        {
            return _hiddenObjects.ContainsKey(workbook);
        }

        /// <summary>
        /// Needs a prior UnhideEverything for this workbook; otherwise the dictionary lookups throw
        /// KeyNotFoundException, and WaitingState still restores the screen.
        /// </summary>
        public void RehideUnhidden(Workbook workbook)
        {
            using (new WaitingState(workbook.Application))
            {
                RehideRanges(workbook);
                RehideSheets(workbook);
            }

            // Removing the entry marks the workbook as no longer unhidden and allows a later
            // UnhideEverything.
            _hiddenObjects.Remove(workbook);
        }

        public void UnhideEverything(Workbook workbook)
        {
            // Add throws when the workbook is already recorded, so a second call without rehiding
            // fails before anything changes.
            _hiddenObjects.Add(workbook, new HiddenObjects());
            using (new WaitingState(workbook.Application))
            {
                UnhideSheets(workbook);
                UnhideRanges(workbook);
            }
        }

        private void RehideRanges(Workbook workbook)
        {
            // Each range is hidden on its own, so one failure does not stop the rest.
            foreach (var r in _hiddenObjects[workbook].Ranges)
            {
                try
                {
                    r.Hidden = true;
                }
                catch
                {
                    // In case of errors, we do not rehide. The user can do this manually.
                }
            }
        }

        private void RehideSheets(Workbook workbook)
        {
            // Sheets deleted while unhidden are skipped. They are matched as objects, as a deleted
            // sheet's name can no longer be read.
            var allWorksheets = workbook.Worksheets.Cast<Worksheet>().ToArray();
            foreach (var worksheet in _hiddenObjects[workbook].HiddenSheets)
            {
                if (allWorksheets.Contains(worksheet))
                {
                    worksheet.Visible = XlSheetVisibility.xlSheetHidden;
                }
            }
            foreach (var worksheet in _hiddenObjects[workbook].VeryHiddenSheets)
            {
                if (allWorksheets.Contains(worksheet))
                {
                    worksheet.Visible = XlSheetVisibility.xlSheetVeryHidden;
                }
            }
        }

        private void UnhideRanges(Workbook workbook)
        {
            foreach (Worksheet worksheet in workbook.Worksheets)
            {
                var hiddenRanges = new WorksheetRangeUnhider(worksheet)
                    .UnhideRows()
                    .UnhideColumns()
                    .Ranges;
                _hiddenObjects[workbook].Ranges.AddRange(hiddenRanges);
            }
        }

        private void UnhideSheets(Workbook workbook)
        {
            foreach (Worksheet worksheet in workbook.Worksheets)
            {
                // Read before the change, so the record keeps the original visibility.
                var originalVisibility = worksheet.Visible;
                switch (originalVisibility)
                {
                    case XlSheetVisibility.xlSheetVisible:
                        break;
                    case XlSheetVisibility.xlSheetHidden:
                        _hiddenObjects[workbook].HiddenSheets.Add(worksheet);
                        break;
                    case XlSheetVisibility.xlSheetVeryHidden:
                        _hiddenObjects[workbook].VeryHiddenSheets.Add(worksheet);
                        break;
                    default:
                        // Throws on any other value; sheets handled earlier stay visible and
                        // recorded.
                        throw new ArgumentOutOfRangeException();
                }
                worksheet.Visible = XlSheetVisibility.xlSheetVisible;
            }
        }

        private class HiddenObjects
        {
            public List<Range> Ranges { get; } = new List<Range>();
            /// <summary>
            /// Hidden and very hidden sheets are kept apart, so each gets its own level back.
            /// </summary>
            public List<Worksheet> HiddenSheets { get; } = new List<Worksheet>();
            public List<Worksheet> VeryHiddenSheets { get; } = new List<Worksheet>();
        }

        /// <summary>
        /// Used with using, so screen updating and the cursor are reset even when the work throws.
        /// Dispose always sets the default cursor, whatever the cursor was before.
        /// </summary>
        private class WaitingState : IDisposable
        {
            private readonly Application _application;

            public WaitingState(Application application)
            {
                _application = application;
                application.ScreenUpdating = false;
                application.Cursor = XlMousePointer.xlWait;
            }

            public void Dispose()
            {
                _application.Cursor = XlMousePointer.xlDefault;
                _application.ScreenUpdating = true;
            }
        }

        private class WorksheetRangeUnhider
        {
            private readonly Range _usedRange;
            private readonly Worksheet _worksheet;

            public WorksheetRangeUnhider(Worksheet worksheet)
            {
                _worksheet = worksheet;
                // The used range is grown by one row and one column, so a run that ends at the
                // last used row or column is followed by a cell that closes it. For example, a
                // 10x5 used range is scanned as 11x6.
                _usedRange = worksheet.UsedRange.Resize[worksheet.UsedRange.Rows.Count + 1, worksheet.UsedRange.Columns.Count + 1];
            }

            public List<Range> Ranges { get; } = new List<Range>();

            public WorksheetRangeUnhider UnhideColumns()
            {
                UnhideRowsOrColumns(
                    _usedRange.Columns,
                    (fromColumn, toColumn) => _worksheet.Range[fromColumn, toColumn].EntireColumn);

                return this;
            }

            public WorksheetRangeUnhider UnhideRows()
            {
                UnhideRowsOrColumns(_usedRange.Rows, (fromRow, toRow) => _worksheet.Range[fromRow, toRow].EntireRow);

                return this;
            }

            /// <summary>
            /// Walks the rows or columns in order. It keeps the first item of the current hidden
            /// run and the item just before the current one. When a visible item follows a run, the
            /// selector builds the range from the run's first item to its last, which is recorded
            /// and unhidden. Example: rows 3–5 hidden and row 6 visible; at row 6 the range 3:5 is
            /// shown. A run still open at the end of the scan is left as it is.
            /// </summary>
            private void UnhideRowsOrColumns(
                Range usedRangeRowsOrColumns,
                Func<Range, Range, Range> rowsOrColumnsSelector)
            {
                Range previous = null;
                Range toBeHiddenRange = null;

                foreach (Range rowOrColumn in usedRangeRowsOrColumns)
                {
                    var isHidden = rowOrColumn.Hidden;

                    // Did we already have an invisible range upfront? If not then store a new one
                    if (isHidden && toBeHiddenRange == null)
                    {
                        toBeHiddenRange = rowOrColumn;
                    }
                    // Hidden range has stopped? 
                    else if (isHidden == false && toBeHiddenRange != null)
                    {
                        // Create the new range based on the invisible sizes and show it.
                        var newRange = rowsOrColumnsSelector(toBeHiddenRange, previous);
                        Ranges.Add(newRange);
                        newRange.Hidden = false;

                        // Remove this as "current" hidden range
                        toBeHiddenRange = null;
                    }

                    // Updated on every step, so when a run ends it points at the run's last hidden
                    // item.
                    previous = rowOrColumn;
                }
            }
        }
    }
}
