/*
 * A borderless sign-in dialog that collects a username and password, filled in at creation from
 * the stored credentials for the registry server. The Login button, which is also the Enter key,
 * closes it with OK, and the "×" button closes it with Cancel. After ShowDialog the caller reads
 * the typed values through GetCredentials.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using NLog;
using BellaTro.Ribbon.Properties;
using BellaTro.Ribbon.Settings;

namespace BellaTro.Ribbon.Login
{
    internal partial class LoginForm : Form
    {
        private static readonly Logger MyLogger = LogManager.GetCurrentClassLogger();

        public LoginForm()
        {
            InitializeComponent();

            // A failure to fill in the fields is only logged, so the form still opens with empty
            // fields.
            try
            {
                PrefillCredentials();
            }
            catch (Exception e)
            {
                MyLogger.Warn(e, "PrefillCredentials. " + e.Message);
            }
        }

        /// <summary>
        /// Returns a new object with ServerName left at "". The caller has to set the server.
        /// </summary>
        public UserCredentials GetCredentials()
        {
            return new UserCredentials {
                Username = UsernameField.Text,
                Password = PasswordField.Text
            };
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void CancelButton_MouseHover(object sender, EventArgs e)
        {
            // White shows against the red hover background that the designer sets for this button.
            // MouseLeave puts back the designer's Firebrick colour.
            CancelButton1.ForeColor = Color.White;
        }

        private void CancelButton_MouseLeave(object sender, EventArgs e)
        {
            CancelButton1.ForeColor = Color.Firebrick;
        }

        private void PrefillCredentials()
        {
            UserCredentials credentials;
            // Nothing in the storage changes here, so disposing it does not write the file.
            using (var s = new CredentialsStorage())
            {
                credentials = s.GetCredentials();
            }
            if (credentials == null)
            {
                return;
            }
            UsernameField.Text = credentials.Username;
            PasswordField.Text = credentials.Password;
        }

        private void RegisterLink_Click(object sender, EventArgs e)
        {
            // Opens the registration link with the shell's default handler.
            Process.Start("https://www.vendor.example/pricing/");
        }

        private void submitLogin_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
