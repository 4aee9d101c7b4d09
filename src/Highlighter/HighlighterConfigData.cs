/*
 * Holds static lookup tables for the highlighter, keyed by shared strings such as "FunctionType
 * Lookup Vlookup": the conditional-format formula text for each rule, its fill color, and ordered
 * operation lists per function group. Condition formulas are written with commas as argument
 * separators and rewritten once, during static initialization, when Excel's decimal separator is a
 * comma. The Formulas, FunctionType and ConsistentFormulas rules inspect the cell's formula, while
 * the FormulaScope, DataType, Activate, Always Active and ProtectionManager rules always evaluate
 * to TRUE. Clear nulls all three public tables.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using static BellaTro.Ribbon.Highlighter.ReferenceFinder;

namespace BellaTro.Ribbon.Highlighter
{
    static class HighlighterConfigData
    {
        /// <summary>
        /// The static initializers do not run again, so after this call Conditions, Colors and
        /// CellReferenceSearchDefinitions stay null and any indexing into them throws until they
        /// are reassigned. ConditionDictionary is left untouched.
        /// </summary>
        public static void Clear()
        {
            Colors = null;
            Conditions = null;
            CellReferenceSearchDefinitions = null;
        }

        /// <summary>
        /// Replaces every comma, including any inside quoted text; for example =FIND("SUM(",
        /// FORMULATEXT(A1)) with ";" becomes =FIND("SUM("; FORMULATEXT(A1)).
        /// </summary>
        private static string LocalizeFormula(string formula, string newSeparator)
        {
            return formula.Replace(",", newSeparator);
        }

        private static Dictionary<string, string> LocalizeFormulas(
            Dictionary<string, string> conditions)
        {
            // The culture's decimal separator only counts when Excel follows system separators;
            // otherwise Excel's own DecimalSeparator decides. With UseSystemSeparators false and
            // DecimalSeparator ",", the formulas are rewritten to semicolons whatever the culture
            // says.
            var numberDecimalSeparator = CultureInfo.CurrentCulture.NumberFormat
                .NumberDecimalSeparator;

            // This runs inside the static initializer of Conditions, so
            // AddinModule.CurrentInstance and its ExcelApp must already be set when the class is
            // first touched.
            var excelApplication = AddinModule.CurrentInstance.ExcelApp.Application;
            var isChangeNecessary = excelApplication.UseSystemSeparators
                ? numberDecimalSeparator == ","
                : excelApplication.DecimalSeparator == ",";

            // When no change is needed the same dictionary object is returned, so Conditions and
            // ConditionDictionary then share one instance; otherwise a new dictionary with the
            // same keys is built.
            return isChangeNecessary
                ? conditions
                    .Select(x => new {x.Key, Formula = LocalizeFormula(x.Value, ";")})
                    .ToDictionary(x => x.Key, x => x.Formula)
                : conditions;
        }

        /// <summary>
        /// Formula text per rule key, written with commas as argument separators.
        /// INDIRECT("rc",FALSE) is the formula's own cell in R1C1 style, so the Default and
        /// ConsistentFormulas rules return TRUE for formula cells and a text otherwise.
        /// SingleReferences strips the leading "=" from the formula text and asks whether the rest
        /// is a reference: "=B2" gives B2 and TRUE, while "=B2+1" makes INDIRECT fail. FIND errors
        /// when its text is missing; the paired rules wrap each FIND in IFERROR(...,FALSE), so a
        /// formula with only MATCH( still yields OR(FALSE, position), which is TRUE.
        /// </summary>
        private static readonly Dictionary<string, string> ConditionDictionary =
            new Dictionary<string, string>
            {
                {
                    "Formulas Default",
                    "=IF(ISFORMULA(INDIRECT(\"rc\",FALSE)),TRUE,\"formulasSingleColor\")"
                },
                {
                    "Formulas SingleReferences",
                    "=ISREF(INDIRECT(RIGHT(FORMULATEXT(A1), LEN(FORMULATEXT(A1))-1)))"
                },
                {
                    "FunctionType Summation Sum",
                    "=FIND(\"SUM(\", FORMULATEXT(A1))"
                },
                {
                    "FunctionType Summation Subtotal",
                    "=FIND(\"SUBTOTAL(\", FORMULATEXT(A1))"
                },
                {
                    "FunctionType Summation +",
                    "=FIND(\"+\", FORMULATEXT(A1))"
                },
                {
                    "FunctionType Summation -",
                    "=FIND(\"-\", FORMULATEXT(A1))"
                },
                {
                    "FunctionType Statistics Average",
                    "=FIND(\"AVERAGE(\", FORMULATEXT(A1))"
                },
                {
                    "FunctionType Statistics Min",
                    "=FIND(\"MIN(\", FORMULATEXT(A1))"
                },
                {
                    "FunctionType Statistics Max",
                    "=FIND(\"MAX(\", FORMULATEXT(A1))"
                },
                {
                    "FunctionType Count Count",
                    "=FIND(\"COUNT(\", FORMULATEXT(A1))"
                },
                {
                    "FunctionType Count Counta",
                    "=FIND(\"COUNTA(\", FORMULATEXT(A1))"
                },
                {
                    "FunctionType Lookup Lookup",
                    "=FIND(\"LOOKUP(\", FORMULATEXT(A1))"
                },
                {
                    "FunctionType Lookup Vlookup",
                    "=FIND(\"VLOOKUP(\", FORMULATEXT(A1))"
                },
                {
                    "FunctionType Lookup Hlookup",
                    "=FIND(\"HLOOKUP(\", FORMULATEXT(A1))"
                },
                {
                    "FunctionType Lookup IndexMatch",
                    "=OR(IFERROR(FIND(\"INDEX(\", FORMULATEXT(A1)), FALSE), IFERROR(FIND(\"MATCH(\", FORMULATEXT(A1)), FALSE))"
                },
                {
                    "FunctionType Conditions If",
                    "=FIND(\"IF(\", FORMULATEXT(A1))"
                },
                {
                    "FunctionType Conditions Sumif(s)",
                    "=OR(IFERROR(FIND(\"SUMIF(\", FORMULATEXT(A1)), FALSE), IFERROR(FIND(\"SUMIFS(\", FORMULATEXT(A1)), FALSE))"
                },
                {
                    "FunctionType Conditions Countif(s)",
                    "=OR(IFERROR(FIND(\"COUNTIF(\", FORMULATEXT(A1)), FALSE), IFERROR(FIND(\"COUNTIFS(\", FORMULATEXT(A1)), FALSE))"
                },
                {
                    "FunctionType Conditions IferrorIfna",
                    "=OR(IFERROR(FIND(\"IFERROR(\", FORMULATEXT(A1)), FALSE), IFERROR(FIND(\"IFNA(\", FORMULATEXT(A1)), FALSE))"
                },
                {
                    "FormulaScope HasReferenceToWorkbook",
                    "=IF(TRUE, TRUE, \"HasReferenceToWorkbook\")"
                },
                {
                    "FormulaScope HasReferenceToWorksheet",
                    "=IF(TRUE, TRUE, \"HasReferenceToWorksheet\")"
                },
                {
                    "FormulaScope HasReferences",
                    "=IF(TRUE, TRUE, \"HasReferences\")"
                },
                {
                    "FormulaScope HasNoReferences",
                    "=IF(TRUE, TRUE, \"HasNoReferences\")"
                },
                {
                    "DataType Number",
                    "=IF(TRUE, TRUE, \"Number\")"
                },
                {
                    "DataType Text",
                    "=IF(TRUE, TRUE, \"Text\")"
                },
                {
                    "DataType Date",
                    "=IF(TRUE, TRUE, \"Date\")"
                },
                {
                    "DataType Custom",
                    "=IF(TRUE, TRUE, \"Custom\")"
                },
                {
                    "ConsistentFormulas",
                    "=IF(ISFORMULA(INDIRECT(\"rc\",FALSE)),TRUE,\"consistentFormulas\")"
                },
                {
                    "Activate",
                    "=IF(TRUE, TRUE, \"Activate\")"
                },
                {
                    "Always Active",
                    "=IF(TRUE, TRUE, \"BellaTro\")"
                },
                {
                    "ProtectionManager UnlockedCells",
                    "=IF(TRUE, TRUE, \"ProtectionManager UnlockedCells\")"
                }
            }
        ;

        /// <summary>
        /// ConditionDictionary must stay declared above this field, because static field
        /// initializers run in textual order and LocalizeFormulas would otherwise receive null. The
        /// IF(TRUE, TRUE, "...") entries always return TRUE; their quoted names are never returned
        /// and only keep their formula texts distinct from one another.
        /// </summary>
        public static Dictionary<string, string> Conditions =
            LocalizeFormulas(ConditionDictionary);

        /// <summary>
        /// Each group key plus an operation name matches a "FunctionType" key in Conditions and
        /// Colors, for example "Lookup" and "Vlookup" give "FunctionType Lookup Vlookup".
        /// FunctionGroup entries carry the function names they stand for, such as INDEX and MATCH
        /// for IndexMatch; the single-function and operator entries pass null.
        /// </summary>
        public static Dictionary<string, List<Operation>>
            CellReferenceSearchDefinitions =
                new Dictionary<string, List<Operation>> {
                    {
                        "Summation", new List<Operation> {
                            // Order determines priority highest to lowest
                            new Operation("-", OperationType.Operator, null),
                            new Operation("+", OperationType.Operator, null),
                            new Operation("Subtotal", OperationType.Function, null),
                            new Operation("Sum", OperationType.Function, null)
                        }
                    },
                    {
                        "Statistics", new List<Operation> {
                            // Order determines priority highest to lowest
                            new Operation("Max", OperationType.Function, null),
                            new Operation("Min", OperationType.Function, null),
                            new Operation("Average", OperationType.Function, null)
                        }
                    },
                    {
                        "Count", new List<Operation> {
                            // Order determines priority highest to lowest
                            new Operation("Counta", OperationType.Function, null),
                            new Operation("Count", OperationType.Function, null)
                        }
                    },
                    {
                        "Lookup", new List<Operation> {
                            // Order determines priority highest to lowest
                            new Operation(
                                "IndexMatch",
                                OperationType.FunctionGroup,
                                new List<string> { "INDEX", "MATCH" }),
                            new Operation("Hlookup", OperationType.Function, null),
                            new Operation("Vlookup", OperationType.Function, null),
                            new Operation("Lookup", OperationType.Function, null)
                        }
                    },
                    {
                        "Conditions", new List<Operation> {
                            // Order determines priority highest to lowest
                            new Operation(
                                "IferrorIfna",
                                OperationType.FunctionGroup,
                                new List<string> { "IFERROR", "IFNA" }),
                            new Operation(
                                "Countif(s)",
                                OperationType.FunctionGroup,
                                new List<string> { "COUNTIF", "COUNTIFS" }),
                            new Operation(
                                "Sumif(s)",
                                OperationType.FunctionGroup,
                                new List<string> { "SUMIF", "SUMIFS" }),
                            new Operation("If", OperationType.Function, null)
                        }
                    }
                };

        /// <summary>
        /// Fill color per rule key, using the same keys as Conditions except "Activate" and "Always
        /// Active". Those two have no entry, so indexing them here throws. Within each
        /// FunctionType, FormulaScope and DataType group the same four colors repeat in order,
        /// which keeps entries distinct inside a group but not across groups.
        /// </summary>
        public static Dictionary<string, Color> Colors = new Dictionary<string, Color> {
            {
                "Formulas Default", Color.Yellow
            },
            {
                "Formulas SingleReferences", Color.DarkKhaki
            },
            {
                "FunctionType Summation Sum", Color.FromArgb(246, 180, 180)
            },
            {
                "FunctionType Summation Subtotal", Color.FromArgb(174, 222, 252)
            },
            {
                "FunctionType Summation +", Color.FromArgb(206, 231, 157)
            },
            {
                "FunctionType Summation -", Color.FromArgb(226, 204, 230)
            },
            {
                "FunctionType Statistics Average", Color.FromArgb(246, 180, 180)
            },
            {
                "FunctionType Statistics Min", Color.FromArgb(174, 222, 252)
            },
            {
                "FunctionType Statistics Max", Color.FromArgb(206, 231, 157)
            },
            {
                "FunctionType Count Count", Color.FromArgb(246, 180, 180)
            },
            {
                "FunctionType Count Counta", Color.FromArgb(174, 222, 252)
            },
            {
                "FunctionType Lookup Lookup", Color.FromArgb(246, 180, 180)
            },
            {
                "FunctionType Lookup Vlookup", Color.FromArgb(174, 222, 252)
            },
            {
                "FunctionType Lookup Hlookup", Color.FromArgb(206, 231, 157)
            },
            {
                "FunctionType Lookup IndexMatch", Color.FromArgb(226, 204, 230)
            },
            {
                "FunctionType Conditions If", Color.FromArgb(246, 180, 180)
            },
            {
                "FunctionType Conditions Sumif(s)", Color.FromArgb(174, 222, 252)
            },
            {
                "FunctionType Conditions Countif(s)", Color.FromArgb(206, 231, 157)
            },
            {
                "FunctionType Conditions IferrorIfna", Color.FromArgb(226, 204, 230)
            },
            {
                "FormulaScope HasReferenceToWorkbook",
                Color.FromArgb(246, 180, 180)
            },
            {
                "FormulaScope HasReferenceToWorksheet",
                Color.FromArgb(174, 222, 252)
            },
            {
                "FormulaScope HasReferences",
                Color.FromArgb(206, 231, 157)
            },
            {
                "FormulaScope HasNoReferences",
                Color.FromArgb(226, 204, 230)
            },
            {
                "DataType Number", Color.FromArgb(246, 180, 180)
            },
            {
                "DataType Text", Color.FromArgb(174, 222, 252)
            },
            {
                "DataType Date", Color.FromArgb(206, 231, 157)
            },
            {
                "DataType Custom",
                Color.FromArgb(226, 204, 230)
            },
            {
                "ConsistentFormulas", Color.Red
            },
            {
                "ProtectionManager UnlockedCells", Color.Yellow
            }
        };
    }
}
