/*
 * Tracks whether the user is logged in, using a bearer token and its expiry time.
 * RequestLoginAsync shows a login form, filled from the stored credentials, until a login succeeds
 * or the dialog is dismissed; each attempt goes through LoginAsync. LoginAsync posts a password
 * grant to the server's /token endpoint. On success it keeps the token and expiry and saves the
 * credentials; otherwise it shows an error box. Dialog and message-box work runs through the
 * add-in dispatcher.
 */
namespace BellaTro.Ribbon.WorkbookAnalysis
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using Shared.Functions.Authentication;
    using Shared.Functions.Settings;
    using Shared.Helpers;
    using Newtonsoft.Json;

    internal class User
    {
        /// <summary>
        /// Starts at the current time, so IsLoggedIn is false until a login sets a later expiry.
        /// </summary>
        private DateTime _expirationDate = DateTime.Now;
        public string Token;

        public bool IsLoggedIn()
        {
            // True only while a token exists and its expiry lies strictly in the future.
            return Token != null && _expirationDate.CompareTo(DateTime.Now) > 0;
        }

        public async Task<bool> RequestLoginAsync()
        {
            var credentials = Storage.GetCredentials();
            var loginForm = new LoginForm
            {
                UsernameField = {Text = credentials.Username}, PasswordField = {Text = credentials.Password}
            };

            // One form instance is reused, so after a failed attempt the dialog reopens with the
            // values just typed. Any result other than OK ends the loop.
            while (!IsLoggedIn())
            {
                // ConfigureAwait(false) below can resume off the UI thread, so the dialog, its
                // fields and Excel are used through the dispatcher.
                var result = AddinModule.CurrentInstance.Dispatcher.Invoke(() => loginForm.ShowDialog(
                    new Win32Window(new IntPtr(AddinModule.CurrentInstance.ExcelApp.Hwnd))));
                if (result != DialogResult.OK)
                {
                    break;
                }

                AddinModule.CurrentInstance.Dispatcher.Invoke(() =>
                {
                    credentials.Username = loginForm.UsernameField.Text;
                    credentials.Password = loginForm.PasswordField.Text;
                });
                await LoginAsync(credentials).ConfigureAwait(false);
            }

            // Returns false when the user cancelled before any login succeeded.
            return IsLoggedIn();
        }

        public async Task LoginAsync(UserCredentials credentials)
        {
            var loginRequest = new LoginRequest(credentials);

            var loginResponse = await loginRequest.Send().ConfigureAwait(false);

            // Success needs both no error field and a token.
            if (loginResponse.error == null && loginResponse.access_token != null)
            {
                Token = loginResponse.access_token;
                // expires_in is in seconds; 3600 keeps the login valid for one hour. If the field
                // is missing from the reply, it deserializes to 0, the expiry is now, and
                // IsLoggedIn stays false.
                _expirationDate = DateTime.Now.AddSeconds(loginResponse.expires_in);
                // Credentials are saved only after a successful login, so rejected input is never
                // stored.
                Storage.SetCredentials(credentials);
            }
            else
            {
                AddinModule.CurrentInstance.Dispatcher.Invoke(() => MessageBox.Show(
                    @"The username and/or password was incorrect. Please try again.", @"Login Failed",
                    MessageBoxButtons.OK, MessageBoxIcon.Hand));
            }
        }

        /// <summary>
        /// Clears the token, sets the expiry back to now and deletes the stored credentials.
        /// </summary>
        public void Logout()
        {
            Token = null;
            _expirationDate = DateTime.Now;
            Storage.DeleteCredentials();
        }

        /// <summary>
        /// Its URI is the configured server with the path replaced by "/token", so any path in the
        /// setting is dropped.
        /// </summary>
        private class LoginRequest
        {
            private readonly UserCredentials _credentials;
            private readonly string _uri;

            public LoginRequest(UserCredentials credentials)
            {
                using (var settings = new RibbonRegistrySettings())
                {
                    var server = settings.GetServer();
                    _uri = new UriBuilder(server)
                    {
                        Path = @"/token"
                    }.ToString();
                    _credentials = credentials;
                }
            }

            public async Task<LoginResponse> Send()
            {
                using (var client = new HttpClient())
                {
                    // The scope is the installation key GUID in "B" format, with braces around it.
                    var parameters = new FormUrlEncodedContent(new Dictionary<string, string>
                    {
                        {@"username", _credentials.Username},
                        {@"password", _credentials.Password},
                        {@"grant_type", @"password"},
                        {@"scope", UniqueInstallationKey.Value.ToString("B")}
                    });

                    var response = await client.PostAsync(_uri, parameters).ConfigureAwait(false);
                    var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // The body is deserialized whatever the HTTP status, so a rejection is seen
                    // through the error field. A reply that is not JSON, or a network failure,
                    // throws to the caller.
                    return JsonConvert.DeserializeObject<LoginResponse>(responseString);
                }
            }
        }

        // ReSharper disable InconsistentNaming
        private class LoginResponse
        {
            /// <summary>
            /// Field names match the JSON keys of the token reply and must not be renamed.
            /// </summary>
            public string error;
            public string access_token;
            public int expires_in;
        }
        // ReSharper restore InconsistentNaming
    }
}
