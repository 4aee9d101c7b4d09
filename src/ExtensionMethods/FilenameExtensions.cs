/*
 * Strips one trailing Excel extension in any case, so "Book.xlsx.XLSX" becomes "Book.xlsx".
 */
using System.Text.RegularExpressions;

namespace BellaTro.Ribbon.ExtensionMethods
{
    internal static class FilenameExtensions
    {
        public static string StripKnownExcelExtension(this string filename)
        {
            return Regex.Replace(filename, @"\.(?:xlm|xls|xlsb|xlsm|xlsx|xlt|xltx|xltm)$", "", RegexOptions.IgnoreCase);
        }
    }
}
