/*
 * Holds no members; SheetManagerManager passes one to the task pane's SetState.
 */
namespace BellaTro.Ribbon.SheetManager
{
    internal class SheetManagerState
    {
    }
}
