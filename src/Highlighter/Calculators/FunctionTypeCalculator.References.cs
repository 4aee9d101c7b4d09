/*
 * Calculate feeds the formulas of the sheet to one ReferenceFinder, and
 * HighlightReferredCellReferences later hands that finder's Result, with the same category's
 * search definitions, to AddReferredCellsBorder. Calculate must run first: until it has, the
 * finder is null and nothing is drawn.
 */
using Microsoft.Office.Interop.Excel;
using BellaTro.Ribbon.ExtensionMethods;

namespace BellaTro.Ribbon.Highlighter.Calculators
{
    internal partial class FunctionTypeCalculator
    {
        /// <summary>
        /// Finds, in every formula of the sheet, the cells that the chosen category's functions and
        /// operators refer to; AddConditionalFormats then draws borders around them.
        /// </summary>
        public void Calculate()
        {
            // The finder is replaced before the early returns, so a run that finds no category or
            // no formulas still leaves a new finder rather than the last run's one.
            _referenceFinder = new ReferenceFinder(Sheet);
            var category = CategoryFromFunctionTypeSelection();
            var formulaCells = Sheet.GetFormulaCells();
            if (category == "" || formulaCells == null)
            {
                return;
            }

            var searchDefinitions = HighlighterConfigData.CellReferenceSearchDefinitions[category];
            foreach (Range cell in formulaCells)
            {
                // A cancel ends the scan at the next cell without clearing the finder.
                if (AddinModule.CurrentInstance.HighlighterShouldCancel)
                {
                    return;
                }

                _referenceFinder.Formula = cell.Formula as string;
                _referenceFinder.Find(searchDefinitions);
            }
        }

        private void HighlightReferredCellReferences(string category)
        {
            if (_referenceFinder == null)
            {
                return;
            }

            AddReferredCellsBorder(HighlighterConfigData.CellReferenceSearchDefinitions[category], _referenceFinder.Result, category);
        }
    }
}
