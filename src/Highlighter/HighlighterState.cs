/*
 * Holds the highlighter's view flags (only Formulas starts on), the function-type selection label
 * (empty by default) and an overall IsEnabled switch.
 */
namespace BellaTro.Ribbon.Highlighter
{
    internal class HighlighterState
    {
        public bool ConsistentFormulas { get; set; } = false;
        public bool DataType { get; set; } = false;
        public bool Formulas { get; set; } = true;
        public bool FormulaScope { get; set; } = false;
        public bool FunctionType { get; set; } = false;
        public string FunctionTypeSelection { get; set; } = "";

        public bool IsEnabled { get; set; } = false;
    }
}
