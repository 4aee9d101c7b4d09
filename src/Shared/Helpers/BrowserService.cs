/*
 * Marshals browser actions onto the thread that owns the EmbeddedBrowser window, either
 * reinitializing it with a URI or, on workbook resize, sizing it to cover the document area, with
 * any error shown in a message box.
 */
using BellaTro.Ribbon.Shared.Functions;
using BellaTro.Ribbon.Shared.Functions.SpreadsheetAnalysis;
using BellaTro.Ribbon.Shared.Properties;
using System;
using System.Windows.Forms;

namespace BellaTro.Ribbon.Shared.Helpers
{
    [Obsolete]
    public class BrowserService : IBrowserService
    {
        private delegate void InvokeBrowserCallback(EmbeddedBrowser browser, string uri);

        /// <summary>
        /// Ends the message loop of the thread raising this event, so a thread running the browser
        /// form stops when the form closes.
        /// </summary>
        private static void HandleFormClosed(object sender, FormClosedEventArgs e)
        {
            Application.ExitThread();
        }

        private static void InvokeBrowser(EmbeddedBrowser browser, string uri)
        {
            // Invoke blocks while the owning thread reruns this method, where InvokeRequired is
            // false and the else branch runs.
            if (browser.InvokeRequired)
            {
                InvokeBrowserCallback d = new InvokeBrowserCallback(InvokeBrowser);
                browser.Invoke(d, new object[] { browser, uri });
            }
            else
            {
                browser.Reinitialize(uri);
            }
        }

        private delegate void InvokeBrowserFullscreenCallback(EmbeddedBrowser browser);

        private static void InvokeBrowserFullscreen(EmbeddedBrowser browser)
        {
            if (browser.InvokeRequired)
            {
                InvokeBrowserFullscreenCallback d = new InvokeBrowserFullscreenCallback(InvokeBrowserFullscreen);
                browser.Invoke(d, new object[] { browser });
            }
            else
            {
                // A minimized window stays minimized; resizing does not restore it.
                if (browser.WindowState != FormWindowState.Minimized)
                {
                    browser.SetWindowToCoverDocumentArea();
                }
            }
        }

        private static void Workbook_Resize()
        {
            try
            {
                if (SessionController.HasBrowser)
                {
                    InvokeBrowserFullscreen(SessionController.Browser);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
