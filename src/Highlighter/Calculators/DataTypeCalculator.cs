/*
 * Sorts every cell of the worksheet's used range into numeric, text, date or custom groups by its
 * number format, then registers one conditional format per group. Calculate must run first,
 * because it fills the four Range fields that AddConditionalFormats later passes on under the
 * names "DataType Number", "DataType Text", "DataType Date" and "DataType Custom". Both methods
 * check the add-in's cancel flag, so a cancelled run can stop partway or add no formats.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using BellaTro.Ribbon.Core.Extensions;
using BellaTro.Ribbon.Core.Utilities;

namespace BellaTro.Ribbon.Highlighter.Calculators
{
    internal class DataTypeCalculator : CalculatorBase, ICalculator
    {
        /// <summary>
        /// Each of the four group ranges starts null and is filled only by Calculate, which passes
        /// it by ref so the collecting call can replace the field's Range.
        /// </summary>
        private Range _customCells;
        private Range _dateCells;

        /// <summary>
        /// Only the values of these format dictionaries are compared, and a cell's NumberFormat
        /// must match one exactly, since string comparison here is case-sensitive.
        /// </summary>
        private readonly Dictionary<string, string> _dateFormats = new Dictionary<string, string>
                                                                   {
                                                                       { "Short Date", "m/d/yyyy" },
                                                                       { "Long Date", "[$-F800]dddd, mmmm dd, yyyy" },
                                                                       { "Time Date", "[$-F400]h:mm:ss AM/PM" }
                                                                   };

        /// <summary>
        /// A cell in one of these formats is grouped by its content rather than its format, in the
        /// last step of Calculate.
        /// </summary>
        private readonly Dictionary<string, string> _generalFormats = new Dictionary<string, string>
                                                                      {
                                                                          { "General", "General" }
                                                                      };

        private Range _numericCells;
        private readonly Dictionary<string, string> _numberFormats = new Dictionary<string, string>
                                                                     {
                                                                         { "Number", "0.00" },
                                                                         { "Currency", "$#,##0.00" },
                                                                         { "Accounting", "_($* #,##0.00_);_($* (#,##0.00);_($* \"\"-\"\"??);(@_)" },
                                                                         { "Percentage", "0.00%" },
                                                                         { "Fraction", "# ?/?" },
                                                                         { "Scientific", "0.00E+00" }
                                                                     };
        private Range _textCells;

        private readonly Dictionary<string, string> _textFormats = new Dictionary<string, string>
                                                                   {
                                                                       { "Text", "@" }
                                                                   };

        /// <summary>
        /// Constructor
        /// </summary>
        public DataTypeCalculator(HighlighterManager highlighter) : base(highlighter)
        {
        }

        /// <summary>
        /// Add Conditional Formats
        /// </summary>
        public void AddConditionalFormats()
        {
            // On cancel this returns before any group gets a format, so none of the four is added.
            if (AddinModule.CurrentInstance.HighlighterShouldCancel)
                return;

            ConditionalFormats.AddFor(_numericCells, "DataType Number");
            ConditionalFormats.AddFor(_textCells, "DataType Text");
            ConditionalFormats.AddFor(_dateCells, "DataType Date");
            ConditionalFormats.AddFor(_customCells, "DataType Custom");
        }

        /// <summary>
        /// Calculate
        /// </summary>
        public void Calculate()
        {
            var worksheetFunction = Workbook.Application.WorksheetFunction;
            Range cells = Sheet.UsedRange.Cells;

            List<string> formatsNumber = _numberFormats.Values.ToList();
            List<string> formatsText = _textFormats.Values.ToList();
            List<string> formatsDate = _dateFormats.Values.ToList();
            List<string> formatsGeneral = _generalFormats.Values.ToList();

            // Tests run in a fixed order and the first match wins: the number, text and date lists
            // come first, then any format outside the general list goes to custom. For example,
            // "0.00%" is numeric, and "yyyy-mm-dd", which is not listed, is custom.
            foreach (Range cell in cells)
            {
                // Breaking here keeps the cells already grouped, so the ranges stay partial.
                if (AddinModule.CurrentInstance.HighlighterShouldCancel)
                    break;

                string numberFormat = (string)cell.NumberFormat;
                if (formatsNumber.Contains(numberFormat))
                {
                    cell.AddCellToCollection(ref _numericCells, Workbook);
                    continue;
                }
                if (formatsText.Contains(numberFormat))
                {
                    cell.AddCellToCollection(ref _textCells, Workbook);
                    continue;
                }
                if (formatsDate.Contains(numberFormat))
                {
                    cell.AddCellToCollection(ref _dateCells, Workbook);
                    continue;
                }
                if (!formatsGeneral.Contains(numberFormat))
                {
                    cell.AddCellToCollection(ref _customCells, Workbook);
                    continue;
                }

                // A General cell holding 42 becomes numeric and one holding "abc" becomes text,
                // while blank, logical and error cells are neither numbers nor text, so they join
                // no group.
                if (worksheetFunction.IsNumber(cell))
                    cell.AddCellToCollection(ref _numericCells, Workbook);
                else if (!worksheetFunction.IsNonText(cell))
                    cell.AddCellToCollection(ref _textCells, Workbook);
            }
        }
    }
}
