/*
 * Keeps a bearer token and its expiry time in memory for the add-in. GetTokenAsync returns the
 * cached token or tries a silent login with the stored credentials, and never shows UI. LoginAsync
 * instead shows the login dialog again and again until the server returns a token or the user
 * cancels. Both paths build a LoginRequest, which posts a password-grant form to the server's
 * "/token" path, and only an interactive success saves the credentials. Logout clears the token,
 * resets the session manager and can delete the stored credentials.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using NLog;
using BellaTro.Ribbon.Common;
using BellaTro.Ribbon.Settings;

namespace BellaTro.Ribbon.Login
{
    /// <summary>
    /// Manages the users's session while they are logged in.
    /// </summary>
    internal class UserManager
    {
        private class LoginRequest
        {
            private readonly string _uri;

            /// <summary>
            /// Overwrites ServerName on the passed credentials object with the registry server.
            /// That value is the one that later goes to storage.
            /// </summary>
            public LoginRequest(UserCredentials credentials)
            {
                Credentials = credentials;

                using (var settings = new RibbonRegistrySettings())
                {
                    Credentials.ServerName = settings.GetServer();
                }

                // Setting Path replaces any path already in the server setting, so requests always
                // go to "/token" on that host.
                _uri = new UriBuilder(Credentials.ServerName) {Path = "/token"}.ToString();
            }

            public UserCredentials Credentials { get; }

            public async Task<LoginResponse> Send()
            {
                ServicePointManagerConfiguration.Ensure.Tls12();

                using (var client = new HttpClient())
                {
                    // The scope is the installation GUID in "B" format, which is 32 hex digits
                    // with hyphens inside braces.
                    var parameters = new FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"username", Credentials.Username},
                        {"password", Credentials.Password},
                        {"grant_type", "password"},
                        { "scope", UniqueInstallationKey.Value.ToString("B") }
                    });

                    // PostAsync does not throw on error status codes, so an error body is parsed
                    // like any other. Network exceptions do go up to the caller.
                    HttpResponseMessage response = await client.PostAsync(_uri, parameters).ConfigureAwait(false);
                    string responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    try
                    {
                        // An empty body deserializes to null and counts as a failed login.
                        return JsonConvert.DeserializeObject<LoginResponse>(responseString) ?? new LoginResponse();
                    }
                    catch (Exception e)
                    {
                        MyLogger.Error(e, "Login error: " + e.Message);
                        // A body that cannot be parsed becomes an error response, which callers
                        // treat as a failed login.
                        return new LoginResponse {error = e.Message};
                    }
                }
            }
        }

        private class LoginResponse
        {
            /// <summary>
            /// Field names match the JSON keys of the token response. expires_in is in seconds.
            /// </summary>
            public string error;
            public string access_token;
            public int expires_in;
        }

        /// <summary>
        /// The expiry starts at the construction time, so this is false until a login succeeds.
        /// </summary>
        public bool UserIsLoggedIn => !string.IsNullOrEmpty(_token) && _expirationDate.CompareTo(DateTime.Now) > 0;

        private static readonly Logger MyLogger = LogManager.GetCurrentClassLogger();

        private DateTime _expirationDate = DateTime.Now;
        private string _token;

        /// <summary>
        /// Returns null when there is no valid token and the silent login fails. Exceptions from
        /// the request are not caught here, unlike in LoginAsync.
        /// </summary>
        public async Task<string> GetTokenAsync()
        {
            if (UserIsLoggedIn)
            {
                return _token;
            }

            if (await TryLoginWithSavedCredentialsAsync().ConfigureAwait(false))
            {
                return _token;
            }

            return null;
        }

        public async Task<bool> LoginAsync()
        {
            MyLogger.Trace("LoginAsync");

            if (UserIsLoggedIn)
            {
                return true;
            }

            // Every exception from the dialog loop or the request is logged and turned into false.
            try
            {
                return await LoginInternalAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                MyLogger.Error(e, "UserManager.LoginAsync " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Erase all credentials from all managers in the plugin that were added because the user is logged in.
        /// </summary>
        /// <param name="keepCredentials"> True: Delete only the token. False: Also delete the stored credentials for the server.</param>
        public void Logout(bool keepCredentials = true, string server = null)
        {
            MyLogger.Trace($"Logout keepCredentials={keepCredentials} {server}");

            // The token is cleared before anything that can throw, so UserIsLoggedIn is already
            // false even if the server argument is missing.
            _token = null;
            _expirationDate = DateTime.Now;

            ResetSessionManager();

            if (!keepCredentials)
            {
                if (server == null)
                {
                    throw new ArgumentNullException(nameof(server));
                }

                // This removes the entries for the given server and also the generic entry with no
                // server.
                using (var s = new CredentialsStorage(server))
                {
                    s.DeleteCredentials();
                }
            }
        }

        private async Task<bool> LoginInternalAsync()
        {
            var loginForm = new LoginForm();

            // Loops until a login succeeds or the dialog closes without OK. After the first
            // request the loop runs off the UI thread, so the dialog and its fields go through the
            // dispatcher.
            try
            {
                // The same form instance is shown again after a failed attempt, so the typed
                // username and password are still there.
                while (!UserIsLoggedIn)
                {
                    DialogResult result = AddinModule.CurrentInstance.Dispatcher.Invoke(
                        () => loginForm.ShowDialog(AddinModule.CurrentInstance.Win32WindowInstance));

                    if (result != DialogResult.OK)
                    {
                        return false;
                    }

                    UserCredentials credentials = AddinModule.CurrentInstance.Dispatcher.Invoke(() => loginForm.GetCredentials());

                    await SubmitLoginRequestToServerAsync(new LoginRequest(credentials)).ConfigureAwait(false);
                }

                return true;
            }
            finally
            {
                // Runs on every exit, including cancel and exceptions, so the form is always
                // disposed on the dispatcher's thread.
                AddinModule.CurrentInstance.Dispatcher.Invoke(loginForm.Dispose);
            }
        }

        /// <summary>
        /// Calls Flush on the session manager, then Activate with the active workbook if one is
        /// open. Any error is logged and goes no further.
        /// </summary>
        private static void ResetSessionManager()
        {
            try
            {
                AddinModule ctx = AddinModule.CurrentInstance;
                ctx.SessionManager.Flush();
                var activeWorkbook = ctx.ExcelApp.ActiveWorkbook;
                if (activeWorkbook != null)
                {
                    ctx.SessionManager.Activate(activeWorkbook);
                }
            }
            catch (Exception e)
            {
                MyLogger.Error(e, "UserManager.ResetSessionManager " + e.Message);
            }
        }

        /// <summary>
        ///     Store the authorisation token in memory, or warn the user of a problem.
        /// </summary>
        /// <param name="request"></param>
        private async Task SubmitLoginRequestToServerAsync(LoginRequest request)
        {
            LoginResponse loginResponse = await request.Send().ConfigureAwait(false);

            // With expires_in of 3600 the token is valid for one hour. With 0 the expiry is now,
            // so UserIsLoggedIn stays false and the login loop shows the dialog again.
            if (loginResponse.error == null && !string.IsNullOrEmpty(loginResponse.access_token))
            {
                // Success
                _token = loginResponse.access_token;
                _expirationDate = DateTime.Now.AddSeconds(loginResponse.expires_in);
                // Credentials are saved only after the server accepts them. The storage stores
                // them under its own registry server.
                using (var credentialsStorage = new CredentialsStorage())
                {
                    credentialsStorage.SaveCredentials(request.Credentials);
                }
            }
            else
            {
                // Failure
                AddinModule.CurrentInstance.Dispatcher.Invoke(
                    () => MessageBox.Show("The username and/or password was incorrect. Please try again.",
                                          "Login Failed", MessageBoxButtons.OK, MessageBoxIcon.Stop));
            }
        }

        /// <summary>
        ///     Uses previously input credentials to log into the server.
        /// </summary>
        /// <returns>
        ///     True if the credentials were legit (server returns token), false if the credentials were not correct (eg.
        ///     incorrect password, or if they could not be found in storage).
        /// </returns>
        private async Task<bool> TryLoginWithSavedCredentialsAsync()
        {
            UserCredentials credentials;
            using (var credentialsStorage = new CredentialsStorage())
            {
                credentials = credentialsStorage.GetCredentials();
            }

            if (credentials == null)
            {
                return false;
            }

            // A failed silent login shows no message and leaves the stored credentials as they
            // are.
            LoginResponse loginResponse = await new LoginRequest(credentials).Send().ConfigureAwait(false);

            if (loginResponse.error != null || string.IsNullOrEmpty(loginResponse.access_token))
            {
                return false;
            }

            _token = loginResponse.access_token;
            _expirationDate = DateTime.Now.AddSeconds(loginResponse.expires_in);

            return true;
        }
    }
}
