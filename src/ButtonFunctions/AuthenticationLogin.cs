/*
 * Completion handler for the login worker: unless the user declined, it checks the worker's result
 * with IsValidToken and shows any failure message, then clears the session status and refreshes
 * the ribbon.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using BellaTro.Ribbon.Shared.Functions;
using BellaTro.Ribbon.Shared.Functions.Authentication;
using BellaTro.Ribbon.Shared.Helpers;

namespace BellaTro.Ribbon.ButtonFunctions
{
    // This class implements the Execution after a login attempt is done.
    internal class AuthenticationLogin : ButtonFunction
    {
        public AuthenticationLogin(AddinModule addinModule) : base(addinModule) { }

        public override void Execute(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (!ManageUserController.UserDecline)
                {
                    // A failed check throws, and the catch turns that into a message box instead
                    // of letting it escape.
                    Assert.IsTrue("The login has failed", AddinModule.IsValidResult(sender, e, IsValidToken));
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
            
            // Cleared on every path, including decline and failure, so the status set when the
            // login dialog opened does not stay on the ribbon.
            SessionController.Status = string.Empty;
            AddinModule.UpdateRibbonStatus();
        }
    }
}
