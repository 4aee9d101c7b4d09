// Stand-in for Excel's Application object: the open workbooks, the active workbook and window,
// the selection, the status bar, the application events and the few worksheet functions the
// add-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ClosedXML.Excel;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>Holds Application.Application, which C# cannot declare in the class itself.</summary>
    public abstract class _Application
    {
        public Application Application => (Application)this;
    }

    public class Application : _Application
    {
        private object _statusBar = false;
        private Workbook _activeWorkbook;

        public Application()
        {
            Workbooks = new Workbooks(this);
            MainWindow = new ExcelWindow(this);
        }

        public event AppEvents_SheetActivateEventHandler SheetActivate;
        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        public event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
        public event AppEvents_WorkbookNewSheetEventHandler WorkbookNewSheet;
        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;

        /// <summary>Excel's main window in this stand-in: ribbon, grid, sheet tabs, task panes.</summary>
        public ExcelWindow MainWindow { get; }

        public Workbooks Workbooks { get; }
        public Workbook ActiveWorkbook => _activeWorkbook;
        public Window ActiveWindow => _activeWorkbook?.Window;
        public object Selection { get; set; }
        public int Hwnd => MainWindow.Handle.ToInt32();
        public bool ScreenUpdating { get; set; } = true;
        public bool UseSystemSeparators { get; set; } = true;
        public string DecimalSeparator { get; set; } = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        public CellFormat FindFormat { get; } = new CellFormat();
        public WorksheetFunction WorksheetFunction { get; } = new WorksheetFunction();
        public Dialogs Dialogs => new Dialogs(this);

        public XlMousePointer Cursor
        {
            get => MainWindow.UseWaitCursor ? XlMousePointer.xlWait : XlMousePointer.xlDefault;
            set => MainWindow.OnUi(() => MainWindow.UseWaitCursor = value == XlMousePointer.xlWait);
        }

        /// <summary>Text in Excel's status bar; false gives the bar back to Excel ("Ready").</summary>
        public object StatusBar
        {
            get => _statusBar;
            set
            {
                _statusBar = value;
                MainWindow.ShowStatus(value is string s ? s : "Ready");
            }
        }

        public Range Union(Range Arg1, Range Arg2)
        {
            if (Arg1.Worksheet != Arg2.Worksheet)
            {
                throw new System.Runtime.InteropServices.COMException("Method 'Union' of object '_Application' failed");
            }
            return new Range(Arg1.Worksheet, Arg1.Areas.Concat(Arg2.Areas).ToList());
        }

        /// <summary>Makes the workbook the active one; opened raises WorkbookOpen before WorkbookActivate.</summary>
        internal void Activate(Workbook workbook, Action opened = null)
        {
            if (_activeWorkbook == workbook) return;
            _activeWorkbook = workbook;
            if (workbook != null)
            {
                Selection = workbook.ActiveSheet is Worksheet sheet ? sheet.Range["A1"] : null;
                opened?.Invoke();
                WorkbookActivate?.Invoke(workbook);
            }
            MainWindow.RefreshView();
        }

        internal void OnSheetActivate(Worksheet sheet)
        {
            Selection = sheet.Range["A1"];
            SheetActivate?.Invoke(sheet);
            MainWindow.RefreshView();
        }

        internal void OnWorkbookOpen(Workbook workbook) => WorkbookOpen?.Invoke(workbook);

        internal void OnNewSheet(Workbook workbook, Worksheet sheet) => WorkbookNewSheet?.Invoke(workbook, sheet);

        internal bool OnBeforeSave(Workbook workbook)
        {
            bool cancel = false;
            WorkbookBeforeSave?.Invoke(workbook, false, ref cancel);
            return !cancel;
        }

        internal bool OnBeforeClose(Workbook workbook)
        {
            bool cancel = false;
            WorkbookBeforeClose?.Invoke(workbook, ref cancel);
            return !cancel;
        }
    }

    public class Workbooks : IEnumerable
    {
        private readonly Application _application;
        private readonly List<Workbook> _workbooks = new List<Workbook>();

        internal Workbooks(Application application)
        {
            _application = application;
        }

        public int Count => _workbooks.Count;

        /// <summary>By name (as Excel shows it) or by 1-based position.</summary>
        public Workbook this[object Index] =>
            Index is int i ? _workbooks[i - 1]
            : _workbooks.FirstOrDefault(w => string.Equals(w.Name, (string)Index, StringComparison.OrdinalIgnoreCase))
              ?? throw new System.Runtime.InteropServices.COMException("Subscript out of range");

        public Workbook Open(string Filename)
        {
            // Read through a stream: like Excel, the stand-in opens a workbook whatever its file name says.
            var workbook = new Workbook(_application, new XLWorkbook(new System.IO.MemoryStream(Calculated(System.IO.File.ReadAllBytes(Filename)))), System.IO.Path.GetFullPath(Filename));
            _workbooks.Add(workbook);
            // As in Excel, the opened workbook is already the active one when WorkbookOpen is raised.
            _application.Activate(workbook, () => _application.OnWorkbookOpen(workbook));
            return workbook;
        }

        /// <summary>
        /// Excel calculates on open the formulas that another program saved without a result. Here
        /// ClosedXML calculates them in a copy of the file, and the results go into the file as the
        /// formulas' saved values. A formula ClosedXML cannot parse (a reference to another workbook)
        /// counts as #REF! in the copy, as one such formula stops every other calculation.
        /// </summary>
        private static byte[] Calculated(byte[] file)
        {
            var results = new Dictionary<string, XLCellValue>();
            using (var copy = new XLWorkbook(new System.IO.MemoryStream(file)))
            {
                var formulas = copy.Worksheets.SelectMany(s => s.CellsUsed(c => c.HasFormula)).ToList();
                var unparsed = formulas.Where(c => !Parses(c)).ToList();
                var uncalculated = formulas.Where(c => c.CachedValue.IsBlank).Except(unparsed).ToList();
                if (uncalculated.Count == 0) return file;
                foreach (var cell in unparsed) cell.Value = XLError.CellReference;
                foreach (var cell in uncalculated) cell.InvalidateFormula();
                foreach (var cell in uncalculated)
                {
                    try
                    {
                        results[cell.Worksheet.Name + "!" + cell.Address] = cell.Value;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            var calculated = new System.IO.MemoryStream();
            calculated.Write(file, 0, file.Length);
            using (var document = SpreadsheetDocument.Open(calculated, true))
            {
                foreach (var sheet in document.WorkbookPart.Workbook.Sheets.Elements<Sheet>())
                {
                    foreach (var cell in ((WorksheetPart)document.WorkbookPart.GetPartById(sheet.Id)).Worksheet.Descendants<Cell>())
                    {
                        if (!results.TryGetValue(sheet.Name + "!" + cell.CellReference, out var value) || value.IsBlank) continue;
                        cell.CellValue = value.IsText || value.IsError ? new CellValue(value.ToString())
                            : value.IsBoolean ? new CellValue(value.GetBoolean()) : new CellValue(value.GetUnifiedNumber());
                        cell.DataType = value.IsText ? new EnumValue<CellValues>(CellValues.String)
                            : value.IsError ? new EnumValue<CellValues>(CellValues.Error)
                            : value.IsBoolean ? new EnumValue<CellValues>(CellValues.Boolean) : null;
                    }
                }
            }
            return calculated.ToArray();
        }

        /// <summary>Whether ClosedXML can read the cell's formula (it calculates it to find out).</summary>
        private static bool Parses(IXLCell cell)
        {
            try
            {
                cell.Worksheet.Evaluate(cell.FormulaA1, cell.Address.ToString());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal void Remove(Workbook workbook)
        {
            _workbooks.Remove(workbook);
            if (_application.ActiveWorkbook == workbook)
            {
                _application.Activate(_workbooks.LastOrDefault());
            }
        }

        public IEnumerator GetEnumerator() => _workbooks.ToList().GetEnumerator();
    }

    /// <summary>The workbook's window; its settings apply to the workbook's active sheet.</summary>
    public class Window
    {
        private readonly Workbook _workbook;

        internal Window(Workbook workbook)
        {
            _workbook = workbook;
        }

        private Worksheet Sheet => (Worksheet)_workbook.ActiveSheet;

        public bool DisplayGridlines
        {
            get => Sheet.Xl.ShowGridLines;
            set { Sheet.Xl.ShowGridLines = value; _workbook.Application.MainWindow.RefreshView(); }
        }

        public XlColorIndex GridlineColorIndex
        {
            get => Sheet.GridlineColorIndex;
            set => Sheet.GridlineColorIndex = value;
        }

        /// <summary>The cells the grid of Excel's window shows now.</summary>
        public Range VisibleRange => _workbook.Application.MainWindow.VisibleRange(Sheet);
    }

    public class CellFormat
    {
        /// <summary>Null: Find ignores the lock state; true or false: Find matches it.</summary>
        public object Locked { get; set; }
    }

    public class WorksheetFunction
    {
        /// <summary>Whether the cell's value, or its formula's result, is a number (dates are numbers).</summary>
        public bool IsNumber(object Arg1) => Value(Arg1)?.IsUnifiedNumber == true;

        /// <summary>Whether the cell's value, or its formula's result, is anything but text.</summary>
        public bool IsNonText(object Arg1) => !(Value(Arg1) is XLCellValue value && value.IsText && value.GetText().Length > 0);

        /// <summary>
        /// Excel runs calls from other threads one at a time; ClosedXML is not thread-safe,
        /// so cells are created and formula results read under this lock.
        /// </summary>
        internal static readonly object Calculation = new object();

        private static XLCellValue? Value(object arg)
        {
            if (!(arg is Range r)) return null;
            lock (Calculation)
            {
                var cell = r.Worksheet.Xl.Cell(r.Row, r.Column);
                try
                {
                    return cell.Value;
                }
                catch (Exception)
                {
                    // ClosedXML recalculates the whole workbook, and one formula it cannot parse stops
                    // that; the cell keeps the result it had (one calculated on open).
                    return cell.CachedValue;
                }
            }
        }
    }

    public class Dialogs
    {
        private readonly Application _application;

        internal Dialogs(Application application)
        {
            _application = application;
        }

        public Dialog this[XlBuiltInDialog Index] => new Dialog(_application);
    }

    public class Dialog
    {
        private readonly Application _application;

        internal Dialog(Application application)
        {
            _application = application;
        }

        /// <summary>Protect Sheet: asks for a password and protects the active sheet with it.</summary>
        public bool Show()
        {
            var sheet = (Worksheet)_application.ActiveWorkbook.ActiveSheet;
            string password = _application.MainWindow.AskPassword("Protect Sheet", "Password to unprotect sheet:");
            if (password == null) return false;
            sheet.Protect(password);
            return true;
        }
    }
}
