// Stand-in for Excel (Microsoft.Office.Interop.Excel): the enums and event delegates the add-in
// uses, with Excel's documented values.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Each enum here has only a few of the members that Excel's interop enum of the same name has,
    /// so any other member is missing in this stub.
    /// </summary>
    public enum XlSheetVisibility { xlSheetVisible = -1, xlSheetHidden = 0, xlSheetVeryHidden = 2 }
    public enum XlBuiltInDialog { xlDialogProtectDocument = 28 }
    public enum XlFormatConditionType { xlExpression = 2 }
    public enum XlFormatConditionOperator { xlEqual = 3 }
    public enum XlBordersIndex { xlEdgeLeft = 7, xlEdgeTop = 8, xlEdgeBottom = 9, xlEdgeRight = 10 }
    public enum XlColorIndex { xlColorIndexAutomatic = -4105, xlColorIndexNone = -4142 }
    public enum XlLineStyle { xlContinuous = 1, xlLineStyleNone = -4142 }
    public enum XlSearchDirection { xlNext = 1, xlPrevious = 2 }
    public enum XlReferenceStyle { xlA1 = 1, xlR1C1 = -4150 }
    public enum XlCellType { xlCellTypeFormulas = -4123 }
    public enum XlMousePointer { xlDefault = -4143, xlWait = 2 }

    public enum XlFileFormat
    {
        xlExcel12 = 50, xlOpenXMLWorkbook = 51, xlOpenXMLWorkbookMacroEnabled = 52,
        xlOpenXMLTemplateMacroEnabled = 53, xlOpenXMLTemplate = 54, xlExcel8 = 56
    }

    public delegate void AppEvents_SheetActivateEventHandler(object Sh);
    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);
    public delegate void AppEvents_WorkbookBeforeSaveEventHandler(Workbook Wb, bool SaveAsUI, ref bool Cancel);
    public delegate void AppEvents_WorkbookNewSheetEventHandler(Workbook Wb, object Sh);
    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);

    /// <summary>Excel's named indexed properties (Range[...], Address[...], Resize[...]).</summary>
    public sealed class Indexer<T>
    {
        private readonly System.Func<object[], T> _get;

        internal Indexer(System.Func<object[], T> get)
        {
            _get = get;
        }

        public T this[params object[] args] => _get(args);
    }
}
