/*
 * Subclasses reach the highlighter's sheet, workbook, form state and conditional formats through
 * the protected properties, which read the HighlighterManager given at construction on each
 * access; Dispose drops that reference.
 */
using System;
using Microsoft.Office.Interop.Excel;

namespace BellaTro.Ribbon.Highlighter.Calculators
{
    /// <summary>
    /// Base of the highlighter's calculators: gives them the highlighter's sheet, workbook, state and
    /// conditional formats.
    /// </summary>
    internal abstract class CalculatorBase : IDisposable
    {
        private HighlighterManager _highlighter;

        protected CalculatorBase(HighlighterManager highlighter)
        {
            _highlighter = highlighter;
        }

        protected ConditionalFormats ConditionalFormats => _highlighter.ConditionalFormats;
        protected HighlighterState FormState => _highlighter.FormState;
        protected Worksheet Sheet => _highlighter.Sheet;
        protected Workbook Workbook => _highlighter.Workbook;

        public void Dispose()
        {
            Dispose(true);
        }

        public virtual void Dispose(bool dispose)
        {
            // After this, every protected property throws NullReferenceException, so a calculator
            // is not used again once disposed.
            _highlighter = null;
        }
    }
}
