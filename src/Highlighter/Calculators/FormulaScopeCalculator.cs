/*
 * Sorts a sheet's formula cells into four scope groups (refers to another workbook, to another
 * worksheet, to cells, or to nothing) by parsing each formula with XLParser, and collects each
 * cell's precedent ranges. The tests run in that order, so a cell joins only the first group that
 * matches. AddConditionalFormats, run after Calculate, adds one configured format per group and
 * draws a full border around each collected precedents range.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;
using BellaTro.Ribbon.Core.Utilities;
using BellaTro.Ribbon.ExtensionMethods;
using XLParser;

namespace BellaTro.Ribbon.Highlighter.Calculators
{
    internal class FormulaScopeCalculator : CalculatorBase, ICalculator
    {
        /// <summary>
        /// Each of these four stays null until a cell is added to it;
        /// RangeUtilities.AddCellToCollection updates it through ref.
        /// </summary>
        private Range _cellsWithoutReferences;
        private Range _cellsWithReferences;
        private Range _cellsWithReferencesToOtherWorkbooks;
        private Range _cellsWithReferencesToOtherWorksheets;
        /// <summary>
        /// One entry for each formula cell whose formula was parsed and whose precedents were read.
        /// </summary>
        private readonly List<Range> _cellGroupsBeingReferred = new List<Range>();

        public FormulaScopeCalculator(HighlighterManager highlighter) : base(highlighter)
        {
        }

        public void AddConditionalFormats()
        {
            if (AddinModule.CurrentInstance.HighlighterShouldCancel)
            {
                return;
            }

            ConditionalFormats.AddFor(_cellsWithReferencesToOtherWorkbooks, "FormulaScope HasReferenceToWorkbook");
            ConditionalFormats.AddFor(_cellsWithReferencesToOtherWorksheets, "FormulaScope HasReferenceToWorksheet");
            ConditionalFormats.AddFor(_cellsWithReferences, "FormulaScope HasReferences");
            ConditionalFormats.AddFor(_cellsWithoutReferences, "FormulaScope HasNoReferences");

            // Every precedents range gets all four border sides, using the colour and condition of
            // the HasReferences group.
            foreach (var cell in _cellGroupsBeingReferred)
            {
                ConditionalFormats.AddBorderFormat(
                    cell,
                    HighlighterConfigData.Colors["FormulaScope HasReferences"],
                    HighlighterConfigData.Conditions["FormulaScope HasReferences"],
                    true,
                    true,
                    true,
                    true
                );
            }
        }

        public void Calculate()
        {
            var formulaCells = Sheet.GetFormulaCells();

            if (formulaCells == null)
            {
                return;
            }

            foreach (Range cell in formulaCells)
            {
                if (AddinModule.CurrentInstance.HighlighterShouldCancel)
                {
                    return;
                }

                try
                {
                    // The A1-style formula text is parsed, and the term names in the parse tree
                    // decide the group. A formula with both File and Prefix terms goes to the
                    // workbook group, since that test runs first.
                    var analyzedFormula = new FormulaAnalyzer(cell.Formula as string);

                    if (HasWorkbookReference(analyzedFormula))
                        RangeUtilities.AddCellToCollection(cell, ref _cellsWithReferencesToOtherWorkbooks, Workbook);
                    else if (HasWorksheetReference(analyzedFormula))
                        RangeUtilities.AddCellToCollection(cell, ref _cellsWithReferencesToOtherWorksheets, Workbook);
                    else if (HasReference(analyzedFormula))
                        RangeUtilities.AddCellToCollection(cell, ref _cellsWithReferences, Workbook);
                    else
                        RangeUtilities.AddCellToCollection(cell, ref _cellsWithoutReferences, Workbook);

                    // Runs after the cell is grouped, so a cell whose Precedents throws (=1+2 has
                    // none) stays in its group but adds no range. The empty catch skips any parse
                    // or Excel error for that cell and moves on.
                    _cellGroupsBeingReferred.Add(cell.Precedents);
                }
                catch
                {
                }
            }
        }

        public override void Dispose(bool dispose)
        {
            _cellGroupsBeingReferred.Clear();

            _cellsWithoutReferences = null;
            _cellsWithReferences = null;
            _cellsWithReferencesToOtherWorkbooks = null;
            _cellsWithReferencesToOtherWorksheets = null;
        }

        private static bool HasReference(FormulaAnalyzer analyzedFormula)
        {
            return HasTerm(analyzedFormula, "Reference");
        }

        private static bool HasTerm(FormulaAnalyzer analyzedFormula, string term)
        {
            // A linear scan over every node of the parse tree; the first node whose term name
            // matches ends it.
            var allNodes = analyzedFormula.AllNodes;
            foreach (var node in allNodes)
            {
                if (node.Term.Name == term)
                {
                    return true;
                }
            }

            return false;
        }

        private static bool HasWorkbookReference(FormulaAnalyzer analyzedFormula)
        {
            return HasTerm(analyzedFormula, "File");
        }

        private static bool HasWorksheetReference(FormulaAnalyzer analyzedFormula)
        {
            return HasTerm(analyzedFormula, "Prefix");
        }
    }
}
