using Microsoft.Office.Interop.Excel;

namespace BellaTro.Ribbon.Core.Utilities
{
    internal static class RangeUtilities
    {
        /// <summary>
        /// Adds the cell to the collection range, which starts as the cell itself when it is still
        /// null.
        /// </summary>
        public static void AddCellToCollection(this Range cell, ref Range collection, Workbook workbook)
        {
            collection = collection == null ? cell : workbook.Application.Union(collection, cell);
        }
    }
}
