/*
 * Completion handler for the logout worker: it checks the worker's result with IsValidSuccess,
 * shows a message box if that check fails, and refreshes the ribbon either way.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using BellaTro.Ribbon.Shared.Functions;
using BellaTro.Ribbon.Shared.Helpers;

namespace BellaTro.Ribbon.ButtonFunctions
{
    // This class implements the Execution after a logout attempt is done.
    internal class AuthenticationLogout : ButtonFunction
    {
        public AuthenticationLogout(AddinModule addinModule) : base(addinModule) { }

        public override void Execute(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                Assert.IsTrue("The logout has failed", AddinModule.IsValidResult(sender, e, IsValidSuccess));
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
            // Runs after a failure as well, so the ribbon always reflects the cleared credentials.
            AddinModule.UpdateRibbonStatus();
        }
    }
}
