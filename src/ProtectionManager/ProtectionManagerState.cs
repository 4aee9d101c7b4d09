/*
 * Declares an empty internal class with no members.
 */
namespace BellaTro.Ribbon.ProtectionManager
{
    internal class ProtectionManagerState
    {
    }
}
