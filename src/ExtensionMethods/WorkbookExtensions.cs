/*
 * Chooses a file extension from a workbook's FileFormat, and adds it to workbook names that have
 * none, such as unsaved ones.
 */
using System.IO;
using Microsoft.Office.Interop.Excel;

namespace BellaTro.Ribbon.ExtensionMethods
{
    internal static class WorkbookExtensions
    {
        public static string GetExtension(this Workbook workbook)
        {
            switch (workbook.FileFormat)
            {
                case XlFileFormat.xlExcel8:
                    return ".xls";
                case XlFileFormat.xlExcel12:
                    return ".xlsb";
                case XlFileFormat.xlOpenXMLWorkbookMacroEnabled:
                    return ".xlsm";
                case XlFileFormat.xlOpenXMLTemplateMacroEnabled:
                    return ".xltm";
                case XlFileFormat.xlOpenXMLTemplate:
                    return ".xltx";
                // Any format not listed above, including the default workbook format, falls back
                // to ".xlsx".
                default:
                    return ".xlsx";
            }
        }

        public static string NameWithExtension(this Workbook workbook)
        {
            // Path.GetExtension returns "" for both "Book1" and "Book1.", so either one becomes
            // "Book1.xlsx" for a default-format workbook.
            return string.IsNullOrEmpty(Path.GetExtension(workbook.Name))
                ? workbook.Name.TrimEnd('.') + workbook.GetExtension()
                : workbook.Name;
        }
    }
}
