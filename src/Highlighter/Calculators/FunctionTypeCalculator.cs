/*
 * Highlights formula cells by the function family picked in FormState.FunctionTypeSelection. Each
 * of the five selection labels adds the configured formats of its family and then calls
 * HighlightReferredCellReferences with the family's category name. AddReferredCellsBorder draws
 * full borders around ranges grouped by operation name, in each operation's colour. An unknown
 * label logs a warning and adds no formats, and a cancellation removes every family's formats
 * after they are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;

namespace BellaTro.Ribbon.Highlighter.Calculators
{
    internal partial class FunctionTypeCalculator : CalculatorBase, ICalculator
    {
        private ReferenceFinder _referenceFinder;

        public FunctionTypeCalculator(HighlighterManager highlighter) : base(highlighter)
        {
        }

        public void AddConditionalFormats()
        {
            // The labels must match these strings exactly; a label that differs in case or spacing
            // falls to default.
            switch (FormState.FunctionTypeSelection)
            {
                case "Sum, subtotal, +, -":
                    // Each Add puts its rule before the others, so the rules go in from the lowest priority
                    // to the highest (CellReferenceSearchDefinitions' order).
                    ConditionalFormats.Add(HighlighterConfigData.Colors["FunctionType Summation Sum"],
                        HighlighterConfigData.Conditions["FunctionType Summation Sum"], null, true);
                    ConditionalFormats.Add(HighlighterConfigData.Colors["FunctionType Summation Subtotal"],
                        HighlighterConfigData.Conditions["FunctionType Summation Subtotal"], null, true);
                    ConditionalFormats.Add(HighlighterConfigData.Colors["FunctionType Summation +"],
                        HighlighterConfigData.Conditions["FunctionType Summation +"], null, true);
                    ConditionalFormats.Add(HighlighterConfigData.Colors["FunctionType Summation -"],
                        HighlighterConfigData.Conditions["FunctionType Summation -"], null, true);
                    // The category passed here is the middle word of this family's config keys,
                    // such as Summation in "FunctionType Summation Sum".
                    HighlightReferredCellReferences("Summation");
                    break;

                case "Average, min, max":
                    // The three statistics rules follow the same lowest-to-highest order as the
                    // summation case.
                    ConditionalFormats.Add(HighlighterConfigData.Colors["FunctionType Statistics Average"],
                        HighlighterConfigData.Conditions["FunctionType Statistics Average"], null, true);
                    ConditionalFormats.Add(HighlighterConfigData.Colors["FunctionType Statistics Min"],
                        HighlighterConfigData.Conditions["FunctionType Statistics Min"], null, true);
                    ConditionalFormats.Add(HighlighterConfigData.Colors["FunctionType Statistics Max"],
                        HighlighterConfigData.Conditions["FunctionType Statistics Max"], null, true);
                    HighlightReferredCellReferences("Statistics");
                    break;

                case "Count, counta":
                    ConditionalFormats.Add(HighlighterConfigData.Colors["FunctionType Count Count"],
                        HighlighterConfigData.Conditions["FunctionType Count Count"], null, true);
                    ConditionalFormats.Add(HighlighterConfigData.Colors["FunctionType Count Counta"],
                        HighlighterConfigData.Conditions["FunctionType Count Counta"], null, true);
                    HighlightReferredCellReferences("Count");
                    break;

                case "Lookup, vlookup, hlookup":
                    ConditionalFormats.Add(HighlighterConfigData.Colors["FunctionType Lookup Lookup"],
                        HighlighterConfigData.Conditions["FunctionType Lookup Lookup"], null, true);
                    ConditionalFormats.Add(HighlighterConfigData.Colors["FunctionType Lookup Vlookup"],
                        HighlighterConfigData.Conditions["FunctionType Lookup Vlookup"], null, true);
                    ConditionalFormats.Add(HighlighterConfigData.Colors["FunctionType Lookup Hlookup"],
                        HighlighterConfigData.Conditions["FunctionType Lookup Hlookup"], null, true);
                    // IndexMatch gets a rule, and an entry in the cleanup list below, though the
                    // selection label does not name it.
                    ConditionalFormats.Add(HighlighterConfigData.Colors["FunctionType Lookup IndexMatch"],
                        HighlighterConfigData.Conditions["FunctionType Lookup IndexMatch"], null, true);
                    HighlightReferredCellReferences("Lookup");
                    break;

                case "If, sumif, countif":
                    ConditionalFormats.Add(HighlighterConfigData.Colors["FunctionType Conditions If"],
                        HighlighterConfigData.Conditions["FunctionType Conditions If"], null, true);
                    ConditionalFormats.Add(HighlighterConfigData.Colors["FunctionType Conditions Sumif(s)"],
                        HighlighterConfigData.Conditions["FunctionType Conditions Sumif(s)"], null, true);
                    ConditionalFormats.Add(HighlighterConfigData.Colors["FunctionType Conditions Countif(s)"],
                        HighlighterConfigData.Conditions["FunctionType Conditions Countif(s)"], null, true);
                    // IferrorIfna gets a rule and a cleanup entry as well, though the label does
                    // not name it either.
                    ConditionalFormats.Add(HighlighterConfigData.Colors["FunctionType Conditions IferrorIfna"],
                        HighlighterConfigData.Conditions["FunctionType Conditions IferrorIfna"], null, true);
                    HighlightReferredCellReferences("Conditions");
                    break;

                default:
                    // With an unknown label no formats are added, but the cancellation cleanup
                    // below still runs over all keys.
                    MyLogger.Warn("Unkown FormState.FunctionTypeSelection");
                    break;
            }

            // Cancellation is checked only after the formats are added, so this removes them
            // again. The list has to name every key used in the switch above, or a cancelled run
            // leaves some formats behind. The formats are found by the keys' condition formulas.
            if (AddinModule.CurrentInstance.HighlighterShouldCancel)
            {
                // ConvertAll turns each key into its configured condition formula, the form
                // DeleteByConditions receives.
                ConditionalFormats.DeleteByConditions(new List<string>
                {
                    "FunctionType Summation -",
                    "FunctionType Summation +",
                    "FunctionType Summation Subtotal",
                    "FunctionType Summation Sum",
                    "FunctionType Statistics Max",
                    "FunctionType Statistics Min",
                    "FunctionType Statistics Average",
                    "FunctionType Count Counta",
                    "FunctionType Count Count",
                    "FunctionType Lookup IndexMatch",
                    "FunctionType Lookup Hlookup",
                    "FunctionType Lookup Vlookup",
                    "FunctionType Lookup Lookup",
                    "FunctionType Conditions IferrorIfna",
                    "FunctionType Conditions Countif(s)",
                    "FunctionType Conditions Sumif(s)",
                    "FunctionType Conditions If"
                }.ConvertAll(key => HighlighterConfigData.Conditions[key]));
            }
        }

        /// <summary>
        /// Maps the same five labels as AddConditionalFormats to their categories and returns an
        /// empty string for any other label.
        /// </summary>
        private string CategoryFromFunctionTypeSelection()
        {
            switch (FormState.FunctionTypeSelection)
            {
                case "Sum, subtotal, +, -":
                    return "Summation";

                case "Average, min, max":
                    return "Statistics";

                case "Count, counta":
                    return "Count";

                case "Lookup, vlookup, hlookup":
                    return "Lookup";

                case "If, sumif, countif":
                    return "Conditions";

                default:
                    return "";
            }
        }

        /// <summary>
        /// For each operation that found ranges, outlines each of its ranges on all four sides.
        /// With category "Lookup" and operation "Vlookup", the colour key read is "FunctionType
        /// Lookup Vlookup". Formats are added in the order of searchDefinitions.
        /// </summary>
        private void AddReferredCellsBorder(IEnumerable<ReferenceFinder.Operation> searchDefinitions,
            IReadOnlyDictionary<string, List<Range>> ranges, string category)
        {
            foreach (var definition in searchDefinitions)
            {
                // Operations that found nothing are skipped, so ranges need not hold a key for
                // every definition.
                if (!ranges.ContainsKey(definition.Name))
                    continue;

                var color = HighlighterConfigData.Colors["FunctionType " + category + " " + definition.Name];
                // Every border uses the "Always Active" condition; only the colour changes from
                // one operation to the next.
                var condition = HighlighterConfigData.Conditions["Always Active"];
                foreach (var range in ranges[definition.Name])
                    ConditionalFormats.AddBorderFormat(range, color, condition, true, true, true, true);
            }
        }

        /// <summary>
        /// One logger shared by all instances of this class.
        /// </summary>
        private static readonly NLog.Logger MyLogger = NLog.LogManager.GetCurrentClassLogger();
    }
}
