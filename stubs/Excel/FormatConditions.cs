// Stand-in for Excel's conditional formatting objects: each FormatCondition is a ClosedXML
// conditional format of the sheet, so saving the workbook writes it to the .xlsx.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>The sheet's conditions that touch a range, in priority order, 1-based.</summary>
    public class FormatConditions : IEnumerable
    {
        private readonly Range _range;

        internal FormatConditions(Range range)
        {
            _range = range;
        }

        private List<FormatCondition> Items =>
            _range.Worksheet.Conditions.Where(c => c.Areas.Any(a => _range.Areas.Any(a.Intersects))).ToList();

        public int Count => Items.Count;

        public object this[object Index] => Items[Convert.ToInt32(Index) - 1];

        /// <summary>Adds an expression condition over the range, with the lowest priority.</summary>
        public object Add(XlFormatConditionType Type, object Operator, object Formula1, object Formula2,
            object String, object TextOperator, object DateOperator, object ScopeType)
        {
            // Type, Operator, Formula2 and the other arguments are ignored in this stub: every
            // added condition is an expression on Formula1, where Excel builds the kind of
            // condition that Type names.
            var condition = new FormatCondition(_range.Worksheet, _range.Areas, (string)Formula1);
            _range.Worksheet.Conditions.Add(condition);
            return condition;
        }

        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class FormatCondition
    {
        private readonly Worksheet _sheet;

        internal FormatCondition(Worksheet sheet, List<Area> areas, string formula)
        {
            _sheet = sheet;
            Areas = areas.ToList();
            Formula1 = formula;
            var first = Areas[0];
            Xl = sheet.Xl.Range(first.R1, first.C1, first.R2, first.C2).AddConditionalFormat();
            foreach (var a in Areas.Skip(1)) Xl.Ranges.Add(sheet.Xl.Range(a.R1, a.C1, a.R2, a.C2));
            Xl.WhenIsTrue(formula.TrimStart('='));
            Interior = new Interior(this);
            Borders = new Borders(this);
        }

        /// <summary>A condition the workbook already had when it was opened.</summary>
        internal FormatCondition(Worksheet sheet, IXLConditionalFormat xl)
        {
            _sheet = sheet;
            Xl = xl;
            Areas = xl.Ranges.Select(r => new Area(r.RangeAddress.FirstAddress.RowNumber, r.RangeAddress.FirstAddress.ColumnNumber,
                r.RangeAddress.LastAddress.RowNumber, r.RangeAddress.LastAddress.ColumnNumber)).ToList();
            Formula1 = xl.Values.TryGetValue(1, out var formula) ? "=" + formula.Value : "";
            Interior = new Interior(this);
            Borders = new Borders(this);
        }

        internal IXLConditionalFormat Xl { get; }
        internal List<Area> Areas { get; }

        public string Formula1 { get; }
        public Interior Interior { get; }
        public Borders Borders { get; }

        public bool StopIfTrue
        {
            get => Xl.StopIfTrue;
            set => Xl.SetStopIfTrue(value);
        }

        /// <summary>Moves this condition before every other condition of the sheet.</summary>
        public void SetFirstPriority()
        {
            _sheet.Conditions.Remove(this);
            _sheet.Conditions.Insert(0, this);
            _sheet.Xl.ConditionalFormats.RemoveAll();
            foreach (var condition in _sheet.Conditions) _sheet.Xl.ConditionalFormats.Add(condition.Xl);
        }

        public void Delete()
        {
            _sheet.Conditions.Remove(this);
            _sheet.Xl.ConditionalFormats.Remove(c => c == Xl);
        }
    }

    public class Interior
    {
        private readonly FormatCondition _condition;

        internal Interior(FormatCondition condition)
        {
            _condition = condition;
        }

        /// <summary>An RGB colour (a System.Drawing.Color here); Excel refuses a palette index such as xlColorIndexNone.</summary>
        public object Color
        {
            set
            {
                // A number throws in this stub and only a System.Drawing.Color is taken, where
                // Excel takes a number as an RGB colour.
                if (!(value is System.Drawing.Color color))
                    throw new System.Runtime.InteropServices.COMException("Unable to set the Color property of the Interior class");
                var fill = _condition.Xl.Style.Fill;
                fill.PatternType = XLFillPatternValues.Solid;
                fill.BackgroundColor = XLColor.FromColor(color);
            }
        }

        /// <summary>A colour of Excel's palette, or xlColorIndexNone for no fill.</summary>
        public object ColorIndex
        {
            set
            {
                var fill = _condition.Xl.Style.Fill;
                bool none = Equals(value, XlColorIndex.xlColorIndexNone);
                fill.PatternType = none ? XLFillPatternValues.None : XLFillPatternValues.Solid;
                fill.BackgroundColor = none ? XLColor.NoColor : XLColor.FromIndex(Convert.ToInt32(value));
            }
        }
    }

    public class Borders
    {
        private readonly FormatCondition _condition;

        internal Borders(FormatCondition condition)
        {
            _condition = condition;
        }

        public Border this[XlBordersIndex Index] => new Border(_condition, Index);

        /// <summary>Only "no border" is used: it clears all four edges.</summary>
        public object LineStyle
        {
            set
            {
                // The value is ignored in this stub and every set clears all four edges, where
                // Excel applies the given line style to them.
                var border = _condition.Xl.Style.Border;
                border.LeftBorder = border.RightBorder = border.TopBorder = border.BottomBorder = XLBorderStyleValues.None;
            }
        }
    }

    public class Border
    {
        private readonly FormatCondition _condition;
        private readonly XlBordersIndex _index;

        internal Border(FormatCondition condition, XlBordersIndex index)
        {
            _condition = condition;
            _index = index;
        }

        /// <summary>Draws this edge as a thin line in the colour.</summary>
        public object Color
        {
            set
            {
                var border = _condition.Xl.Style.Border;
                var color = XLColor.FromColor((Color)value);
                switch (_index)
                {
                    case XlBordersIndex.xlEdgeLeft: border.LeftBorder = XLBorderStyleValues.Thin; border.LeftBorderColor = color; break;
                    case XlBordersIndex.xlEdgeRight: border.RightBorder = XLBorderStyleValues.Thin; border.RightBorderColor = color; break;
                    case XlBordersIndex.xlEdgeTop: border.TopBorder = XLBorderStyleValues.Thin; border.TopBorderColor = color; break;
                    default: border.BottomBorder = XLBorderStyleValues.Thin; border.BottomBorderColor = color; break;
                }
            }
        }
    }
}
