// Stand-in for Excel's Range object: one or more rectangular areas of a worksheet, read and
// written through ClosedXML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using ClosedXML.Parser;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>A rectangle of cells, 1-based and inclusive.</summary>
    internal struct Area
    {
        public const int MaxRow = 1048576, MaxColumn = 16384;
        public static readonly Area Sheet = new Area(1, 1, MaxRow, MaxColumn);
        private static readonly Regex CellPattern = new Regex(@"^\$?([A-Za-z]{1,3})?\$?(\d+)?$");

        public readonly int R1, C1, R2, C2;

        public Area(int r1, int c1, int r2, int c2)
        {
            R1 = Math.Min(r1, r2); C1 = Math.Min(c1, c2); R2 = Math.Max(r1, r2); C2 = Math.Max(c1, c2);
        }

        public long Cells => (long)(R2 - R1 + 1) * (C2 - C1 + 1);

        public bool Contains(int row, int column) => row >= R1 && row <= R2 && column >= C1 && column <= C2;

        public bool Intersects(Area o) => R1 <= o.R2 && o.R1 <= R2 && C1 <= o.C2 && o.C1 <= C2;

        public static Area Bounding(Area a, Area b) =>
            new Area(Math.Min(a.R1, b.R1), Math.Min(a.C1, b.C1), Math.Max(a.R2, b.R2), Math.Max(a.C2, b.C2));

        /// <summary>"A1", "$A$1:$B$2", "A:C", "2:3", "Sheet1!A1", "A1,C3"; another sheet's address throws.</summary>
        public static List<Area> Parse(string address, string sheetName)
        {
            int bang = address.LastIndexOf('!');
            if (bang >= 0)
            {
                if (!string.Equals(address.Substring(0, bang).Trim('\''), sheetName, StringComparison.OrdinalIgnoreCase))
                    throw new COMException("Method 'Range' of object '_Worksheet' failed");
                address = address.Substring(bang + 1);
            }
            return address.Split(',').Select(part =>
            {
                var ends = part.Trim().Split(':');
                var first = ParseCell(ends[0], true);
                var last = ParseCell(ends[ends.Length - 1], false);
                return new Area(first.Item1, first.Item2, last.Item1, last.Item2);
            }).ToList();
        }

        private static Tuple<int, int> ParseCell(string text, bool start)
        {
            var m = CellPattern.Match(text.Trim());
            if (!m.Success || (!m.Groups[1].Success && !m.Groups[2].Success))
                throw new COMException("Method 'Range' of object '_Worksheet' failed");
            int column = m.Groups[1].Success ? XLHelper.GetColumnNumberFromLetter(m.Groups[1].Value.ToUpperInvariant()) : start ? 1 : MaxColumn;
            int row = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : start ? 1 : MaxRow;
            return Tuple.Create(row, column);
        }

        /// <summary>
        /// Whole rows and columns come out as cell ranges such as $A$1:$C$1048576 in this stub,
        /// where Excel writes $A:$C.
        /// </summary>
        public string ToAddress() =>
            "$" + XLHelper.GetColumnLetterFromNumber(C1) + "$" + R1 +
            (Cells == 1 ? "" : ":$" + XLHelper.GetColumnLetterFromNumber(C2) + "$" + R2);
    }

    public class Range : IEnumerable
    {
        private enum Axis { Cells, Rows, Columns }

        private readonly Axis _axis;

        internal Range(Worksheet sheet, List<Area> areas) : this(sheet, areas, Axis.Cells) { }

        private Range(Worksheet sheet, List<Area> areas, Axis axis)
        {
            Worksheet = sheet;
            Areas = areas;
            _axis = axis;
            // The arguments are ignored in this stub, so the address is always absolute A1 without
            // a sheet name, where Excel honours RowAbsolute, ColumnAbsolute, ReferenceStyle and
            // External.
            Address = new Indexer<string>(args => string.Join(",", Areas.Select(a => a.ToAddress())));
            // Both the row and the column size must be given in this stub, where Excel keeps the
            // range's own size for an omitted argument.
            Resize = new Indexer<Range>(args => new Range(Worksheet, new List<Area>
            {
                new Area(Row, Column, Row + Convert.ToInt32(args[0]) - 1, Column + Convert.ToInt32(args[1]) - 1)
            }));
        }

        internal List<Area> Areas { get; }
        private IEnumerable<IXLCell> XlCells => Areas.SelectMany(a => Xl.Range(a.R1, a.C1, a.R2, a.C2).Cells());
        private IXLCell FirstCell
        {
            get { lock (WorksheetFunction.Calculation) return Xl.Cell(Row, Column); }
        }
        private IXLWorksheet Xl => Worksheet.Xl;

        public Worksheet Worksheet { get; }
        public Application Application => Worksheet.Application;
        public int Row => Areas[0].R1;
        public int Column => Areas[0].C1;
        public Range Cells => new Range(Worksheet, Areas, Axis.Cells);
        public Range Rows => new Range(Worksheet, Areas, Axis.Rows);
        public Range Columns => new Range(Worksheet, Areas, Axis.Columns);
        public Range EntireRow => new Range(Worksheet, Areas.Select(a => new Area(a.R1, 1, a.R2, Area.MaxColumn)).ToList(), Axis.Rows);
        public Range EntireColumn => new Range(Worksheet, Areas.Select(a => new Area(1, a.C1, Area.MaxRow, a.C2)).ToList(), Axis.Columns);
        public Indexer<string> Address { get; }
        public Indexer<Range> Resize { get; }
        public FormatConditions FormatConditions => new FormatConditions(this);

        /// <summary>
        /// A cell count above int.MaxValue is capped in this stub, where Excel raises an overflow
        /// error and leaves large counts to CountLarge.
        /// </summary>
        public int Count => _axis == Axis.Rows ? Areas.Sum(a => a.R2 - a.R1 + 1)
            : _axis == Axis.Columns ? Areas.Sum(a => a.C2 - a.C1 + 1)
            : (int)Math.Min(int.MaxValue, Areas.Sum(a => a.Cells));

        public object CountLarge => Areas.Sum(a => a.Cells);

        /// <summary>The cell at a position relative to the range's top-left cell, as Range.Cells[r, c].</summary>
        public object this[object RowIndex, object ColumnIndex] =>
            Cell(Row + Convert.ToInt32(RowIndex) - 1, Column + Convert.ToInt32(ColumnIndex) - 1);

        public object Formula
        {
            // Only the first cell is read in this stub, where Excel gives an array of formulas for
            // a range of several cells.
            get => FirstCell.HasFormula ? "=" + FirstCell.FormulaA1 : FirstCell.GetString();
            set
            {
                var text = Convert.ToString(value);
                foreach (var cell in XlCells)
                {
                    if (text.StartsWith("=")) cell.FormulaA1 = text.Substring(1);
                    else if (double.TryParse(text, out var number)) cell.Value = number;
                    else cell.Value = text;
                }
            }
        }

        /// <summary>
        /// ClosedXML's parser reads a reference to another workbook only in the file's form, [1]Sheet1!A1,
        /// so each workbook's name stands for an index during the conversion.
        /// </summary>
        public object FormulaR1C1
        {
            get
            {
                if (!FirstCell.HasFormula) return FirstCell.GetString();
                var books = new List<string>();
                var indexed = BookPattern.Replace(FirstCell.FormulaA1, m =>
                {
                    if (!m.Groups[1].Success) return m.Value;
                    if (!books.Contains(m.Groups[1].Value)) books.Add(m.Groups[1].Value);
                    return "[" + (books.IndexOf(m.Groups[1].Value) + 1) + "]";
                });
                return "=" + BookPattern.Replace(FormulaConverter.ToR1C1(indexed, Row, Column),
                    m => m.Groups[1].Success ? "[" + books[int.Parse(m.Groups[1].Value) - 1] + "]" : m.Value);
            }
        }

        /// <summary>Strings, and the [book] before a sheet's name (not R[1]C[1] or Table[Column]).</summary>
        private static readonly Regex BookPattern = new Regex(@"""[^""]*""|(?<![\w\]])\[([^\[\]]+)\](?=[^\[\]""]*!)");

        /// <summary>
        /// A mix of formula and constant cells gives false in this stub, where Excel gives null.
        /// </summary>
        public object HasFormula => XlCells.All(c => c.HasFormula);

        public object NumberFormat
        {
            get
            {
                var format = FirstCell.Style.NumberFormat;
                return !string.IsNullOrEmpty(format.Format) ? format.Format
                    : BuiltInFormats.TryGetValue(format.NumberFormatId, out var text) ? text : "General";
            }
            set
            {
                foreach (var cell in XlCells) cell.Style.NumberFormat.Format = (string)value;
            }
        }

        private static readonly Dictionary<int, string> BuiltInFormats = new Dictionary<int, string>
        {
            { 0, "General" }, { 1, "0" }, { 2, "0.00" }, { 3, "#,##0" }, { 4, "#,##0.00" }, { 9, "0%" },
            { 10, "0.00%" }, { 11, "0.00E+00" }, { 12, "# ?/?" }, { 13, "# ??/??" }, { 14, "m/d/yyyy" },
            { 15, "d-mmm-yy" }, { 16, "d-mmm" }, { 17, "mmm-yy" }, { 18, "h:mm AM/PM" }, { 19, "h:mm:ss AM/PM" },
            { 20, "h:mm" }, { 21, "h:mm:ss" }, { 22, "m/d/yyyy h:mm" }, { 49, "@" }
        };

        /// <summary>Rows or columns as a whole: hidden when every one of them is.</summary>
        public dynamic Hidden
        {
            get => _axis == Axis.Columns
                ? Areas.All(a => Enumerable.Range(a.C1, a.C2 - a.C1 + 1).All(c => Xl.Column(c).IsHidden))
                : Areas.All(a => Enumerable.Range(a.R1, a.R2 - a.R1 + 1).All(r => Xl.Row(r).IsHidden));
            set
            {
                foreach (var a in Areas)
                {
                    if (_axis == Axis.Columns)
                        for (int c = a.C1; c <= a.C2; c++) { if ((bool)value) Xl.Column(c).Hide(); else Xl.Column(c).Unhide(); }
                    else
                        for (int r = a.R1; r <= a.R2; r++) { if ((bool)value) Xl.Row(r).Hide(); else Xl.Row(r).Unhide(); }
                }
                Application.MainWindow.RefreshView();
            }
        }

        public object Locked
        {
            // Only the first cell is read in this stub, where Excel gives null when the cells
            // differ.
            get => FirstCell.Style.Protection.Locked;
            set
            {
                foreach (var a in Areas) Xl.Range(a.R1, a.C1, a.R2, a.C2).Style.Protection.Locked = Convert.ToBoolean(value);
            }
        }

        /// <summary>The formula cells of the range; throws when there are none, as Excel does.</summary>
        public Range SpecialCells(XlCellType Type, object Value = null)
        {
            // Type and Value are ignored in this stub and formula cells are always returned, where
            // Excel picks the cells of the given type.
            var cells = Xl.CellsUsed(c => c.HasFormula)
                .Where(c => Areas.Any(a => a.Contains(c.Address.RowNumber, c.Address.ColumnNumber)))
                .OrderBy(c => c.Address.RowNumber).ThenBy(c => c.Address.ColumnNumber)
                .Select(c => new Area(c.Address.RowNumber, c.Address.ColumnNumber, c.Address.RowNumber, c.Address.ColumnNumber))
                .ToList();
            if (cells.Count == 0) throw new COMException("No cells were found.");
            return new Range(Worksheet, cells);
        }

        /// <summary>The cells on this sheet that the formulas refer to, directly or through other cells; throws when none.</summary>
        public Range Precedents
        {
            get
            {
                var found = new List<Area>();
                var queue = new Queue<IXLCell>(XlCells.Where(c => c.HasFormula));
                var seen = new HashSet<string>();
                while (queue.Count > 0)
                {
                    foreach (var area in References(queue.Dequeue().FormulaA1))
                    {
                        if (!seen.Add(area.ToAddress())) continue;
                        found.Add(area);
                        foreach (var cell in Xl.Range(area.R1, area.C1, area.R2, area.C2).CellsUsed(c => c.HasFormula)) queue.Enqueue(cell);
                    }
                }
                if (found.Count == 0) throw new COMException("No cells were found.");
                return new Range(Worksheet, found);
            }
        }

        private static readonly Regex ReferencePattern = new Regex(
            @"""[^""]*""|'[^']*'!|[A-Za-z_][\w.]*!|\[[^\]]*\]|(?<![\w.$])(\$?[A-Za-z]{1,3}\$?\d+(?::\$?[A-Za-z]{1,3}\$?\d+)?)(?![\w(!])");

        /// <summary>Same-sheet A1 references of a formula; strings and other sheets' references are skipped.</summary>
        private IEnumerable<Area> References(string formula)
        {
            bool otherSheet = false;
            foreach (Match m in ReferencePattern.Matches(formula))
            {
                if (m.Value.EndsWith("!")) { otherSheet = true; continue; }
                if (m.Groups[1].Success && !otherSheet) yield return Area.Parse(m.Groups[1].Value, Worksheet.Name)[0];
                otherSheet = false;
            }
        }

        /// <summary>
        /// Finds the next cell after After (by rows, wrapping around) whose text contains What and,
        /// with SearchFormat, whose lock state matches Application.FindFormat.Locked. Null when none.
        /// </summary>
        public Range Find(object What, object After = null, object LookIn = null, object LookAt = null, object SearchOrder = null,
            XlSearchDirection SearchDirection = XlSearchDirection.xlNext, object MatchCase = null, object MatchByte = null, object SearchFormat = null)
        {
            // LookIn, LookAt, SearchOrder, SearchDirection, MatchCase and MatchByte are ignored in
            // this stub: a match is always a case-sensitive substring of the displayed text,
            // searched forward row by row, where Excel applies those arguments.
            var text = Convert.ToString(What) ?? "";
            var locked = SearchFormat is bool useFormat && useFormat ? Application.FindFormat.Locked : null;
            var candidates = Areas.SelectMany(a => Enumerable.Range(a.R1, a.R2 - a.R1 + 1)
                    .SelectMany(r => Enumerable.Range(a.C1, a.C2 - a.C1 + 1).Select(c => Tuple.Create(r, c))))
                .Where(p =>
                {
                    lock (WorksheetFunction.Calculation)
                    {
                        var cell = Xl.Cell(p.Item1, p.Item2);
                        return cell.GetFormattedString().Contains(text) &&
                               (locked == null || cell.Style.Protection.Locked == Convert.ToBoolean(locked));
                    }
                })
                .ToList();
            if (candidates.Count == 0) return null;
            var after = After as Range;
            // With no After, the first match is returned even when it is the top-left cell, where
            // Excel starts after that cell and reaches it last.
            var next = after == null ? candidates[0]
                : candidates.FirstOrDefault(p => p.Item1 > after.Row || (p.Item1 == after.Row && p.Item2 > after.Column)) ?? candidates[0];
            return Cell(next.Item1, next.Item2);
        }

        /// <summary>Makes this range the selection of Excel's window.</summary>
        public void Select()
        {
            if (Worksheet.Workbook.ActiveSheet != Worksheet)
                throw new COMException("Select method of Range class failed");
            Application.Selection = this;
            Application.MainWindow.ShowSelection();
        }

        private Range Cell(int row, int column) => new Range(Worksheet, new List<Area> { new Area(row, column, row, column) });

        public IEnumerator GetEnumerator()
        {
            foreach (var a in Areas.ToList())
            {
                if (_axis == Axis.Rows)
                    for (int r = a.R1; r <= a.R2; r++) yield return new Range(Worksheet, new List<Area> { new Area(r, a.C1, r, a.C2) }, Axis.Rows);
                else if (_axis == Axis.Columns)
                    for (int c = a.C1; c <= a.C2; c++) yield return new Range(Worksheet, new List<Area> { new Area(a.R1, c, a.R2, c) }, Axis.Columns);
                else
                    for (int r = a.R1; r <= a.R2; r++)
                        for (int c = a.C1; c <= a.C2; c++) yield return Cell(r, c);
            }
        }
    }
}
