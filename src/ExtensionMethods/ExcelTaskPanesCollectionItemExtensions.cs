using AddinExpress.XL;

namespace BellaTro.Ribbon.ExtensionMethods
{
    /// <summary>
    ///     Extension method for <see cref="ADXExcelTaskPanesCollectionItem"/> to ease accessing
    ///     task panes when they don't yet have an instance yet, or cannot be counted on to have
    ///     an instance at all. Ie. we want to treat TaskPaneInstance as of type T (typed) and
    ///     not<see cref="ADXExcelTaskPane"/> (base type). 
    ///
    ///     Provides a unified way to ensure that a pane has an instance (or explicitly crashes
    ///     when the type is unsupported).
    /// </summary>
    internal static class ExcelTaskPanesCollectionItemExtensions
    {
        internal static T GetInstanceOrCreate<T>(this ADXExcelTaskPanesCollectionItem item) where T : ADXExcelTaskPane
        {
            // Creates an instance only when none exists. The cast throws InvalidCastException if
            // the existing instance is not a T.
            return (T) (item.TaskPaneInstance ?? item.CreateTaskPaneInstance());
        }
    }
}
