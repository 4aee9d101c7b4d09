/*
 * Holds the add-in user's access token and its expiry and runs the password login against the
 * configured server. RequestLoginAsync fills a login form with the stored credentials and keeps
 * showing it until LoginAsync succeeds or the user cancels. LoginAsync sends a LoginRequest, reads
 * the LoginResponse and on success saves the credentials. Logout clears the token and the stored
 * credentials.
 */
using Newtonsoft.Json;
using BellaTro.Ribbon.Shared.Functions.Authentication;
using BellaTro.Ribbon.Shared.Functions.Settings;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BellaTro.Ribbon {
    class User {
        public String Token = null;
        private DateTime ExpirationDate = DateTime.Now;
        private static readonly byte[] Entropy = System.Text.Encoding.Unicode.GetBytes("ENTROPY_PLACEHOLDER");

        public bool IsLoggedIn() {
            // A null token or an expiry at or before now both count as logged out, so a newly
            // created User is logged out.
            return Token != null && ExpirationDate.CompareTo(DateTime.Now) > 0;
        }

        public async Task<bool> RequestLoginAsync() {
            var credentials = Storage.GetCredentials();

            var loginForm = new LoginForm();
            loginForm.UsernameField.Text = credentials.Username;
            loginForm.PasswordField.Text = credentials.Password;

            // Each OK retries with the edited fields, and after a failed attempt, which shows a
            // message, the loop shows the form again.
            while (!IsLoggedIn()) {
                var excelHandle = (System.IntPtr)AddinModule.CurrentInstance.ExcelApp.Hwnd;
                var result = loginForm.ShowDialog(new Shared.Helpers.Win32Window(excelHandle));

                if (result != DialogResult.OK) {
                    break;
                }

                credentials.Username = loginForm.UsernameField.Text;
                credentials.Password = loginForm.PasswordField.Text;

                await LoginAsync(credentials);
            }
            return IsLoggedIn();
        }

        public async Task LoginAsync(UserCredentials credentials) {
            var loginRequest = new LoginRequest(credentials);
            var loginResponse = await loginRequest.Send();
            if (loginResponse.error == null && loginResponse.access_token != null) {
                Token = loginResponse.access_token;
                // expires_in is in seconds, so a value of 3600 keeps IsLoggedIn true for one hour
                // from now.
                ExpirationDate = DateTime.Now.AddSeconds(loginResponse.expires_in);
                // Credentials are stored only after a successful login.
                Storage.SetCredentials(credentials);
            } else {
                var result = AddinModule.CurrentInstance.Dispatcher.Invoke(() =>
                    MessageBox.Show("The username and/or password was incorrect. Please try again.", "Login Failed",
                        MessageBoxButtons.OK, MessageBoxIcon.Error));
            }
        }

        public void Logout() {
            Token = null;
            ExpirationDate = DateTime.Now;
            Storage.DeleteCredentials();
        }

        class LoginRequest {
            UserCredentials Credentials;
            private string Uri;

            public LoginRequest(UserCredentials credentials) {
                using (var registrySettings = new RibbonRegistrySettings()) {
                    var baseUrl = registrySettings.GetServer();
                    Uri = new UriBuilder(baseUrl) {Path = "/token"}.ToString();
                    Credentials = credentials;
                }
            }

            public async Task<LoginResponse> Send() {
                using (var client = new HttpClient()) {
                    var parameters = new FormUrlEncodedContent(new Dictionary<string, string> {
                        {"username", Credentials.Username},
                        {"password", Credentials.Password},
                        {"grant_type", "password"},
                        {"scope", UniqueInstallationKey.Value.ToString("B")}
                    });

                    var response = await client.PostAsync(Uri, parameters);
                    // The body is parsed whatever the status code, so LoginAsync recognises a
                    // rejected login by its error field or by a missing access_token.
                    var responseString = await response.Content.ReadAsStringAsync();

                    return JsonConvert.DeserializeObject<LoginResponse>(responseString);
                }
            }
        }

        class LoginResponse {
            /// <summary>
            /// The property names match the JSON field names of the token reply, which is how
            /// Json.NET binds them.
            /// </summary>
            public string error { get; set; }
            public string access_token { get; set; }
            public int expires_in { get; set; }
        }
    }
}
