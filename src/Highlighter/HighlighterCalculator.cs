/*
 * Drives the five per-feature highlight calculators for one HighlighterManager and temporarily
 * changes the window's gridlines. The constructor builds every calculator on the shared manager
 * and records the window's gridline visibility and color. AddConditionalFormats turns gridlines
 * on, registers the "Activate" rule, then lets each feature enabled in FormState add its own
 * rules. Calculate runs the same enabled calculators in the same order. Dispose restores the
 * recorded gridline settings and disposes the calculators.
 */
using BellaTro.Ribbon.Highlighter.Calculators;
using System;

namespace BellaTro.Ribbon.Highlighter
{
    internal class HighlighterCalculator : IDisposable
    {
        /// <summary>
        /// Recorded in the constructor before AddConditionalFormats overrides it, and written back
        /// in Dispose.
        /// </summary>
        private readonly Microsoft.Office.Interop.Excel.XlColorIndex
            _originalGridLineColorIndex;

        private readonly bool _originalIsDisplayGridlines;

        private ConsistentFormulasCalculator _consistentFormulasCalculator;
        private DataTypeCalculator _dataTypeCalculator;
        private FormulasCalculator _formulasCalculator;
        private FormulaScopeCalculator _formulaScopeCalculator;
        private FunctionTypeCalculator _functionTypeCalculator;
        private HighlighterManager _highlighter;

        public HighlighterCalculator(HighlighterManager highlighter)
        {
            _highlighter = highlighter;
            _consistentFormulasCalculator = new ConsistentFormulasCalculator(highlighter);
            _dataTypeCalculator = new DataTypeCalculator(highlighter);
            _formulaScopeCalculator = new FormulaScopeCalculator(highlighter);
            _functionTypeCalculator = new FunctionTypeCalculator(highlighter);
            _formulasCalculator = new FormulasCalculator(highlighter);

            _originalIsDisplayGridlines = _highlighter.Window.DisplayGridlines;
            _originalGridLineColorIndex = highlighter.Window.GridlineColorIndex;
        }

        public void Dispose()
        {
            // The window may already be gone at disposal; the saved settings are restored only if
            // it still exists, while the calculators are disposed either way.
            if (_highlighter.Window != null)
            {
                _highlighter.Window.DisplayGridlines = _originalIsDisplayGridlines;
                _highlighter.Window.GridlineColorIndex = _originalGridLineColorIndex;
            }

            // Cleared only after the restore above, which still reads it; a second Dispose would
            // then fail at the Window check, so dispose once.
            _highlighter = null;
            _consistentFormulasCalculator?.Dispose();
            _consistentFormulasCalculator = null;
            _dataTypeCalculator?.Dispose();
            _dataTypeCalculator = null;
            _formulaScopeCalculator?.Dispose();
            _formulaScopeCalculator = null;
            _functionTypeCalculator?.Dispose();
            _functionTypeCalculator = null;
            _formulasCalculator?.Dispose();
            _formulasCalculator = null;
        }

        public void AddConditionalFormats()
        {
            // Gridlines are forced on with a fixed color index while highlighting; Dispose undoes
            // both.
            _highlighter.Window.DisplayGridlines = true;
            _highlighter.Window.GridlineColorIndex =
                (Microsoft.Office.Interop.Excel.XlColorIndex)40;


            // Added before any feature rules, so the "Activate" rule is present even when every
            // FormState flag is off.
            _highlighter.ConditionalFormats.Add(
                Microsoft.Office.Interop.Excel.XlColorIndex.xlColorIndexNone,
                Microsoft.Office.Interop.Excel.XlLineStyle.xlLineStyleNone,
                HighlighterConfigData.Conditions["Activate"],
                null,
                true);

            // Flags are read at call time, and Calculate repeats these checks in the same order,
            // so both calls reach the same calculators only while FormState is unchanged between
            // them.
            if (_highlighter.FormState.Formulas)
            {
                _formulasCalculator.AddConditionalFormats();
            }

            if (_highlighter.FormState.FunctionType)
            {
                _functionTypeCalculator.AddConditionalFormats();
            }

            if (_highlighter.FormState.FormulaScope)
            {
                _formulaScopeCalculator.AddConditionalFormats();
            }

            if (_highlighter.FormState.DataType)
            {
                _dataTypeCalculator.AddConditionalFormats();
            }

            if (_highlighter.FormState.ConsistentFormulas)
            {
                _consistentFormulasCalculator.AddConditionalFormats();
            }
        }

        public void Calculate()
        {
            if (_highlighter.FormState.Formulas)
            {
                _formulasCalculator.Calculate();
            }

            if (_highlighter.FormState.FunctionType)
            {
                _functionTypeCalculator.Calculate();
            }

            if (_highlighter.FormState.FormulaScope)
            {
                _formulaScopeCalculator.Calculate();
            }

            if (_highlighter.FormState.DataType)
            {
                _dataTypeCalculator.Calculate();
            }

            if (_highlighter.FormState.ConsistentFormulas)
            {
                _consistentFormulasCalculator.Calculate();
            }
        }
    }
}
