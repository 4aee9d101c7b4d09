/*
 * Reads a range's HasFormula as a plain bool; a mixed range gives a non-bool value, which counts
 * as false.
 */
using Excel = Microsoft.Office.Interop.Excel;

namespace BellaTro.Ribbon.ExtensionMethods
{
    internal static class RangeExtensions
    {
        public static bool HasFormula(this Excel.Range range)
        {
            return (range.HasFormula as bool?) == true;
        }
    }
}
