// Stand-in for Excel's Workbook, Sheets and Worksheet objects, each backed by ClosedXML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public class Workbook
    {
        private readonly Dictionary<IXLWorksheet, Worksheet> _sheets = new Dictionary<IXLWorksheet, Worksheet>();
        private Worksheet _activeSheet;

        internal Workbook(Application application, XLWorkbook xl, string fullName)
        {
            Application = application;
            Xl = xl;
            FullName = fullName;
            Window = new Window(this);
            Worksheets = new Sheets(this);
            _activeSheet = Sheet(xl.Worksheets.FirstOrDefault(s => s.TabActive && s.Visibility == XLWorksheetVisibility.Visible)
                                 ?? xl.Worksheets.First(s => s.Visibility == XLWorksheetVisibility.Visible));
        }

        internal XLWorkbook Xl { get; }
        internal Window Window { get; }
        public Application Application { get; }
        public string FullName { get; private set; }
        public string Name => Path.GetFileName(FullName);
        public Sheets Worksheets { get; }
        public Sheets Sheets => Worksheets;
        public object ActiveSheet => _activeSheet;

        public XlFileFormat FileFormat
        {
            get
            {
                switch (Path.GetExtension(FullName).ToLowerInvariant())
                {
                    case ".xls": return XlFileFormat.xlExcel8;
                    case ".xlsb": return XlFileFormat.xlExcel12;
                    case ".xlsm": return XlFileFormat.xlOpenXMLWorkbookMacroEnabled;
                    case ".xltx": return XlFileFormat.xlOpenXMLTemplate;
                    case ".xltm": return XlFileFormat.xlOpenXMLTemplateMacroEnabled;
                    default: return XlFileFormat.xlOpenXMLWorkbook;
                }
            }
        }

        internal Worksheet Sheet(IXLWorksheet xl)
        {
            if (!_sheets.TryGetValue(xl, out var sheet))
            {
                _sheets[xl] = sheet = new Worksheet(this, xl);
            }
            return sheet;
        }

        public void Activate() => Application.Activate(this);

        /// <summary>Raises WorkbookBeforeSave; unless a handler cancels, writes the .xlsx.</summary>
        public void Save()
        {
            // Excel's Save writes the workbook in its own file format, but this stub always writes
            // .xlsx content through SaveCopyAs, even when FileFormat reports xlExcel8, xlExcel12
            // or a macro-enabled format.
            if (Application.OnBeforeSave(this))
            {
                SaveCopyAs(FullName);
            }
        }

        /// <summary>Writes the workbook as .xlsx content, whatever the file name says.</summary>
        public void SaveCopyAs(object Filename)
        {
            // ClosedXML reads the stream of the last save again on the next one, so it stays open.
            var content = new MemoryStream();
            Xl.SaveAs(content);
            File.WriteAllBytes((string)Filename, content.ToArray());
        }

        /// <summary>Raises WorkbookBeforeClose; unless a handler cancels, closes the workbook.</summary>
        public bool Close()
        {
            // Excel's Workbook.Close takes SaveChanges, Filename and RouteWorkbook and returns
            // nothing; this stub takes no arguments and instead returns whether the workbook was
            // closed.
            if (!Application.OnBeforeClose(this)) return false;
            Application.Workbooks.Remove(this);
            return true;
        }

        internal void SetActiveSheet(Worksheet sheet)
        {
            if (_activeSheet == sheet) return;
            _activeSheet = sheet;
            sheet.Xl.SetTabActive();
            if (Application.ActiveWorkbook == this)
            {
                Application.OnSheetActivate(sheet);
            }
        }
    }

    public class Sheets : IEnumerable
    {
        private readonly Workbook _workbook;

        internal Sheets(Workbook workbook)
        {
            _workbook = workbook;
        }

        public int Count => _workbook.Xl.Worksheets.Count;

        /// <summary>By name or by 1-based position.</summary>
        public object this[object Index] =>
            _workbook.Sheet(Index is int i ? _workbook.Xl.Worksheet(i)
                : _workbook.Xl.Worksheets.TryGetWorksheet((string)Index, out var ws) ? ws
                : throw new COMException("Subscript out of range"));

        /// <summary>Adds a sheet after the active one, makes it active and raises WorkbookNewSheet.</summary>
        public Worksheet Add()
        {
            int n = Count + 1;
            while (_workbook.Xl.Worksheets.Contains("Sheet" + n)) n++;
            // Excel's Sheets.Add takes Before, After, Count and Type, and puts the new sheet
            // before the active one when Before and After are left out; this stub takes none of
            // them and adds the sheet through ClosedXML's Add, which puts it last.
            var sheet = _workbook.Sheet(_workbook.Xl.Worksheets.Add("Sheet" + n));
            _workbook.Application.OnNewSheet(_workbook, sheet);
            sheet.Activate();
            return sheet;
        }

        public IEnumerator GetEnumerator() => _workbook.Xl.Worksheets.Select(_workbook.Sheet).ToList().GetEnumerator();
    }

    public class Worksheet
    {
        internal Worksheet(Workbook workbook, IXLWorksheet xl)
        {
            Parent = workbook;
            Xl = xl;
            Range = new Indexer<Range>(args => args.Length > 1 && args[1] != null && !(args[1] is Missing)
                ? new Range(this, new List<Area> { Area.Bounding(((Range)args[0]).Areas[0], ((Range)args[1]).Areas[0]) })
                : args[0] is Range r ? r : new Range(this, Area.Parse((string)args[0], Name)));
            Conditions.AddRange(xl.ConditionalFormats.Select(c => new FormatCondition(this, c)));
        }

        internal IXLWorksheet Xl { get; }
        internal XlColorIndex GridlineColorIndex { get; set; } = XlColorIndex.xlColorIndexAutomatic;
        internal List<FormatCondition> Conditions { get; } = new List<FormatCondition>();
        internal Workbook Workbook => Parent;

        public Workbook Parent { get; }
        public Application Application => Parent.Application;
        public string Name => Xl.Name;
        public Range Cells => new Range(this, new List<Area> { Area.Sheet });
        public Indexer<Range> Range { get; }
        public bool ProtectContents => Xl.Protection.IsProtected;

        /// <summary>The cells from the first to the last one holding a value, formula or cell format.</summary>
        public Range UsedRange
        {
            get
            {
                var used = Xl.RangeUsed(XLCellsUsedOptions.AllContents | XLCellsUsedOptions.NormalFormats)?.RangeAddress;
                return used == null
                    ? Range["A1"]
                    : new Range(this, new List<Area> { new Area(used.FirstAddress.RowNumber, used.FirstAddress.ColumnNumber, used.LastAddress.RowNumber, used.LastAddress.ColumnNumber) });
            }
        }

        public XlSheetVisibility Visible
        {
            get => Xl.Visibility == XLWorksheetVisibility.Visible ? XlSheetVisibility.xlSheetVisible
                : Xl.Visibility == XLWorksheetVisibility.Hidden ? XlSheetVisibility.xlSheetHidden
                : XlSheetVisibility.xlSheetVeryHidden;
            set
            {
                if (value != XlSheetVisibility.xlSheetVisible &&
                    Workbook.Xl.Worksheets.Count(s => s.Visibility == XLWorksheetVisibility.Visible && s != Xl) == 0)
                {
                    throw new COMException("Unable to set the Visible property of the Worksheet class");
                }
                Xl.Visibility = value == XlSheetVisibility.xlSheetVisible ? XLWorksheetVisibility.Visible
                    : value == XlSheetVisibility.xlSheetHidden ? XLWorksheetVisibility.Hidden
                    : XLWorksheetVisibility.VeryHidden;
                if (value != XlSheetVisibility.xlSheetVisible && Workbook.ActiveSheet == this)
                {
                    Workbook.Worksheets.Cast<Worksheet>().First(s => s.Visible == XlSheetVisibility.xlSheetVisible).Activate();
                }
                Application.MainWindow.RefreshView();
            }
        }

        /// <summary>Makes this the active sheet; raises SheetActivate when it changes. Hidden sheets refuse.</summary>
        public void Activate()
        {
            if (Visible != XlSheetVisibility.xlSheetVisible)
            {
                throw new COMException("Activate method of Worksheet class failed");
            }
            Workbook.SetActiveSheet(this);
        }

        /// <summary>What the sheet's protection allows; like Excel, it keeps the options after Unprotect.</summary>
        public Protection Protection => new Protection(Xl.Protection);

        public bool ProtectDrawingObjects => ProtectContents && !Xl.Protection.AllowedElements.HasFlag(XLSheetProtectionElements.EditObjects);

        public bool ProtectScenarios => ProtectContents && !Xl.Protection.AllowedElements.HasFlag(XLSheetProtectionElements.EditScenarios);

        /// <summary>
        /// As in Excel, an argument left out protects drawing objects and scenarios and allows none of
        /// the rest; cells stay selectable.
        /// </summary>
        public void Protect(object Password = null, object DrawingObjects = null, object Contents = null, object Scenarios = null,
            object AllowFormattingCells = null, object AllowFormattingColumns = null,
            object AllowFormattingRows = null, object AllowInsertingColumns = null, object AllowInsertingRows = null,
            object AllowInsertingHyperlinks = null, object AllowDeletingColumns = null, object AllowDeletingRows = null,
            object AllowSorting = null, object AllowFiltering = null, object AllowUsingPivotTables = null)
        {
            // Excel's Protect has UserInterfaceOnly as its fifth parameter, and this stub lacks
            // it, so positional arguments from the fifth on land one parameter earlier than they
            // would in Excel.
            if (Xl.Protection.IsProtected) return;
            XLSheetProtectionElements If(object argument, bool value, XLSheetProtectionElements element) =>
                argument is bool given && given == value ? element : XLSheetProtectionElements.None;
            var allowed = XLSheetProtectionElements.SelectEverything
                | If(DrawingObjects, false, XLSheetProtectionElements.EditObjects) | If(Scenarios, false, XLSheetProtectionElements.EditScenarios)
                | If(AllowFormattingCells, true, XLSheetProtectionElements.FormatCells) | If(AllowFormattingColumns, true, XLSheetProtectionElements.FormatColumns)
                | If(AllowFormattingRows, true, XLSheetProtectionElements.FormatRows) | If(AllowInsertingColumns, true, XLSheetProtectionElements.InsertColumns)
                | If(AllowInsertingRows, true, XLSheetProtectionElements.InsertRows) | If(AllowInsertingHyperlinks, true, XLSheetProtectionElements.InsertHyperlinks)
                | If(AllowDeletingColumns, true, XLSheetProtectionElements.DeleteColumns) | If(AllowDeletingRows, true, XLSheetProtectionElements.DeleteRows)
                | If(AllowSorting, true, XLSheetProtectionElements.Sort) | If(AllowFiltering, true, XLSheetProtectionElements.AutoFilter)
                | If(AllowUsingPivotTables, true, XLSheetProtectionElements.PivotTables);
            var password = Password as string;
            if (string.IsNullOrEmpty(password)) Xl.Protection.Protect(allowed);
            else Xl.Protection.Protect(password, XLProtectionAlgorithm.DefaultProtectionAlgorithm, allowed);
        }

        /// <summary>
        /// A wrong password throws, as Excel does. Without a password, a password-protected sheet asks
        /// for it the way Excel does; cancelling that throws too.
        /// </summary>
        public void Unprotect(object Password = null)
        {
            if (!Xl.Protection.IsProtected) return;
            if (!Xl.Protection.IsPasswordProtected)
            {
                Xl.Unprotect();
                return;
            }
            var password = Password as string ?? Application.MainWindow.AskPassword("Unprotect Sheet", "Password:");
            try
            {
                Xl.Unprotect(password ?? throw new COMException("The password you supplied is not correct."));
            }
            catch (Exception e) when (!(e is COMException))
            {
                throw new COMException("The password you supplied is not correct. Verify that the CAPS LOCK key is off and be sure to use the correct capitalization.");
            }
        }
    }

    /// <summary>What a sheet's protection allows besides selecting cells.</summary>
    public class Protection
    {
        private readonly IXLSheetProtection _xl;

        internal Protection(IXLSheetProtection xl)
        {
            _xl = xl;
        }

        public bool AllowFormattingCells => _xl.AllowedElements.HasFlag(XLSheetProtectionElements.FormatCells);
        public bool AllowFormattingColumns => _xl.AllowedElements.HasFlag(XLSheetProtectionElements.FormatColumns);
        public bool AllowFormattingRows => _xl.AllowedElements.HasFlag(XLSheetProtectionElements.FormatRows);
        public bool AllowInsertingColumns => _xl.AllowedElements.HasFlag(XLSheetProtectionElements.InsertColumns);
        public bool AllowInsertingRows => _xl.AllowedElements.HasFlag(XLSheetProtectionElements.InsertRows);
        public bool AllowInsertingHyperlinks => _xl.AllowedElements.HasFlag(XLSheetProtectionElements.InsertHyperlinks);
        public bool AllowDeletingColumns => _xl.AllowedElements.HasFlag(XLSheetProtectionElements.DeleteColumns);
        public bool AllowDeletingRows => _xl.AllowedElements.HasFlag(XLSheetProtectionElements.DeleteRows);
        public bool AllowSorting => _xl.AllowedElements.HasFlag(XLSheetProtectionElements.Sort);
        public bool AllowFiltering => _xl.AllowedElements.HasFlag(XLSheetProtectionElements.AutoFilter);
        public bool AllowUsingPivotTables => _xl.AllowedElements.HasFlag(XLSheetProtectionElements.PivotTables);
    }
}
