/*
 * Temporarily reveals everything hidden in a workbook and later restores it. UnhideEverything
 * records, per workbook, which worksheets were hidden or very hidden and which entire rows and
 * columns were hidden, then makes them all visible. RehideUnhidden uses those records to hide them
 * again and then drops them. The three dictionaries are keyed by workbook and are filled and
 * emptied together, so a workbook is in the unhidden state exactly between those two calls.
 */
using System.Collections.Generic;

namespace BellaTro.Ribbon
{
    using XL = Microsoft.Office.Interop.Excel;
    class UnhidingService
    {
        Dictionary<XL.Workbook, List<XL.Worksheet>> HiddenWorksheets = new Dictionary<XL.Workbook, List<XL.Worksheet>>();
        Dictionary<XL.Workbook, List<XL.Worksheet>> VeryHiddenWorksheets = new Dictionary<XL.Workbook, List<XL.Worksheet>>();
        Dictionary<XL.Workbook, List<XL.Range>> HiddenRanges = new Dictionary<XL.Workbook, List<XL.Range>>();
        public void UnhideEverything(XL.Workbook workbook)
        {
            // Dictionary.Add throws if the workbook already has entries, so a second
            // UnhideEverything before RehideUnhidden fails here before anything is changed.
            HiddenWorksheets.Add(workbook, new List<XL.Worksheet>());
            VeryHiddenWorksheets.Add(workbook, new List<XL.Worksheet>());
            HiddenRanges.Add(workbook, new List<XL.Range>());

            UnhideSheets(workbook);
            UnhideRanges(workbook);
        }

        public bool InUnhiddenState(XL.Workbook workbook)
        {
            return
                HiddenWorksheets.ContainsKey(workbook) || VeryHiddenWorksheets.ContainsKey(workbook) || HiddenRanges.ContainsKey(workbook)
                ;
        }

        private void UnhideSheets(XL.Workbook workbook)
        {
            foreach (XL.Worksheet sheet in workbook.Worksheets)
            {
                if (sheet.Visible == XL.XlSheetVisibility.xlSheetHidden)
                {
                    HiddenWorksheets[workbook].Add(sheet);
                }
                if (sheet.Visible == XL.XlSheetVisibility.xlSheetVeryHidden)
                {
                    VeryHiddenWorksheets[workbook].Add(sheet);
                }
                // Every sheet is set visible, including ones that already were. Only the two
                // hidden states are recorded, so sheets that started visible are never hidden
                // again.
                sheet.Visible = XL.XlSheetVisibility.xlSheetVisible;
            }
        }

        private void UnhideRanges(XL.Workbook workbook)
        {
            foreach (XL.Worksheet sheet in workbook.Worksheets)
            {
                // Only rows and columns inside UsedRange are checked, so hidden rows or columns
                // beyond the used area are neither recorded nor unhidden. The whole row or column
                // is stored, so rehiding covers all of it.
                foreach (XL.Range row in sheet.UsedRange.Rows)
                {
                    if (row.Hidden)
                    {
                        HiddenRanges[workbook].Add(row.EntireRow);
                        row.EntireRow.Hidden = false;
                    }
                }
                foreach (XL.Range column in sheet.UsedRange.Columns)
                {
                    if (column.Hidden)
                    {
                        HiddenRanges[workbook].Add(column.EntireColumn);
                        column.EntireColumn.Hidden = false;
                    }
                }
            }
        }

        public void RehideUnhidden(XL.Workbook workbook)
        {
            // Ranges are rehidden before sheets. The records are forgotten last, so
            // InUnhiddenState turns false and the workbook can be unhidden again.
            RehideRanges(workbook);
            RehideSheets(workbook);

            ForgetAll(workbook);
        }

        private bool WorksheetInWorkbook(XL.Worksheet worksheet, XL.Workbook workbook)
        {
            // Compares by reference, so a sheet deleted since unhiding is skipped instead of
            // having its visibility set.
            foreach (XL.Worksheet _worksheet in workbook.Worksheets)
            {
                if (_worksheet == worksheet) return true;
            }
            return false;
        }

        private void RehideSheets(XL.Workbook workbook)
        {
            // Requires a prior UnhideEverything for this workbook; otherwise indexing the
            // dictionary throws KeyNotFoundException.
            foreach (XL.Worksheet sheet in HiddenWorksheets[workbook])
            {
                if (WorksheetInWorkbook(sheet, workbook))
                {
                    sheet.Visible = XL.XlSheetVisibility.xlSheetHidden;
                }
            }
            foreach (XL.Worksheet sheet in VeryHiddenWorksheets[workbook])
            {
                if (WorksheetInWorkbook(sheet, workbook))
                {
                    sheet.Visible = XL.XlSheetVisibility.xlSheetVeryHidden;
                }
            }
        }

        private void RehideRanges(XL.Workbook workbook)
        {
            foreach (XL.Range range in HiddenRanges[workbook])
            {
                try
                {
                    range.Hidden = true;
                }
                catch
                {
                    //Failing to rehide this previously hidden range is acceptable
                    //This can occur when the range/sheet is removed in the mean-time
                }
            }
        }

        private void ForgetAll(XL.Workbook workbook)
        {
            HiddenWorksheets.Remove(workbook);
            VeryHiddenWorksheets.Remove(workbook);
            HiddenRanges.Remove(workbook);
        }
    }
}
