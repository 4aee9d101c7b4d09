/*
 * Wraps a native window handle as an IWin32Window, so a WinForms dialog can use a native window as
 * its owner; User passes Excel's main window handle.
 */
namespace BellaTro.Ribbon.Shared.Helpers
{
    using System;
    using System.Windows.Forms;

    internal class Win32Window : IWin32Window
    {
        public Win32Window(IntPtr aHandle)
        {
            Handle = aHandle;
        }

        public IntPtr Handle { get; }
    }
}
