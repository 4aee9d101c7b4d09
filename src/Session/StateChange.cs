/*
 * Activation states, plus an interface for objects that can be activated and deactivated.
 */
using BellaTro.Ribbon.Analysis;

namespace BellaTro.Ribbon.Session
{
    public enum StateChange
    {
        Activate,
        Deactivate
    }

    public interface ISessionable
    {
        void Activate();
        void Deactivate();
    }
}
