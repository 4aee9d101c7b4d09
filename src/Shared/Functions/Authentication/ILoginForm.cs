/*
 * Abstraction of a modal login dialog, so callers can prefill it, show it over a window and read
 * the entered credentials back.
 */
using System;
using System.Windows.Forms;

namespace BellaTro.Ribbon.Shared.Functions.Authentication
{
    public interface ILoginForm : IDisposable
    {
        DialogResult DialogResult { get; set; }
        string Password { get; set; }
        string Username { get; set; }

        void SetFields(string username, string password);
        DialogResult ShowDialog(IWin32Window win32Window);

        string GetUsername();
        string GetPassword();
    }
}
