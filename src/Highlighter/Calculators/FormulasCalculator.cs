/*
 * Adds two conditional formats for formulas, each taking its color and condition from
 * configuration entries with the same key; no per-cell work is done because Calculate is empty.
 */
using BellaTro.Ribbon.Core.Extensions;

namespace BellaTro.Ribbon.Highlighter.Calculators
{
    internal class FormulasCalculator : CalculatorBase, ICalculator
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FormulasCalculator(HighlighterManager highlighter) : base(highlighter)
        {
        }

        /// <summary>
        /// Add Conditional Formats
        /// </summary>
        public void AddConditionalFormats()
        {
            // Unlike the data-type calculator, this ignores the cancel flag and does not depend on
            // Calculate having run.
            ConditionalFormats.Add(HighlighterConfigData.Colors["Formulas Default"],
                                   HighlighterConfigData.Conditions["Formulas Default"]);
            ConditionalFormats.Add(HighlighterConfigData.Colors["Formulas SingleReferences"],
                                   HighlighterConfigData.Conditions["Formulas SingleReferences"]);
        }

        /// <summary>
        /// Calculate
        /// </summary>
        public void Calculate()
        {
        }
    }
}
