/*
 * Runs the whole login exchange from its constructor. It fills the dialog from credentials saved
 * encrypted on disk, waits for OK and posts a password-grant form to the server's /token endpoint.
 * When the reply carries no error, Connect saves the entered credentials; CheckResponse then
 * either passes the token to ManageUserController or shows the error and reopens the dialog. A
 * reply other than OK, a timeout or a connection failure marks the attempt as declined for the
 * caller.
 */
using System;
using NLog;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json.Linq;
using BellaTro.Ribbon.Shared.Functions.Settings;
using BellaTro.Ribbon.Shared.Helpers;

namespace BellaTro.Ribbon.Shared.Functions.Authentication
{
    public class LoginFormHandler
    {
        public ILoginForm Form { get; }
        /// <summary>
        /// ManageUserController reads this after the constructor returns to decide whether to try
        /// again.
        /// </summary>
        public bool UserDecline { get; set; } = false;

        private readonly string _baseUrl;
        private readonly HttpClient _client;
        private readonly IDialogService _dialogService;
        private readonly IntPtr _excelAppHwnd;

        public LoginFormHandler(HttpClient client, ILoginForm form, IDialogService dialogService, IntPtr excelAppHwnd)
        {
            using (RibbonRegistrySettings settings = new RibbonRegistrySettings())
            {
                this._baseUrl = settings.GetServer();
            }
            // Shown while the dialog is open; CheckResponse clears it once a token arrives.
            SessionController.Status = SessionController.StatusOptions[0];
            _client = client;
            Form = form;
            _dialogService = dialogService;
            _excelAppHwnd = excelAppHwnd;
            // The dialog and the server call finish before construction returns, so the caller can
            // read UserDecline straight away.
            ShowDialog(dialogService);
        }

        private void ShowDialog(IDialogService dialogService)
        {
            // Read always returns both keys, possibly empty, so these lookups cannot fail.
            var readFields = Read();
            Form.SetFields(readFields["username"], readFields["password"]);
            using (Form)
            {
                var reply = Form.ShowDialog(new Win32Window(_excelAppHwnd));
                try
                {
                    // Any reply other than OK throws here and is handled as a decline by the catch
                    // below.
                    Assert.IsTrue(string.Empty, reply == DialogResult.OK);
                    var credentials = GetCredentials(Form.GetUsername(), Form.GetPassword(), reply);
                    // No answer within 60 seconds is reported as declined; the time the user then
                    // spends in a retry dialog does not count. Wait wraps connection failures in an
                    // AggregateException.
                    var responded = new TaskCompletionSource<bool>();
                    var connect = Connect(credentials, responded);
                    // WaitAny returns -1 only when neither task finishes in time, which fails this
                    // assert.
                    Assert.IsTrue("The login is timed out", Task.WaitAny(new Task[] { connect, responded.Task }, SessionController.Timeout) >= 0);
                    // Once responded is set, this still blocks until CheckResponse, including any
                    // retry dialog it opens, has finished.
                    connect.Wait();
                }
                catch (Exception exception) when (exception is ArgumentException || exception is AggregateException)
                {
                    UserDecline = true;
                    dialogService.ShowMessage(exception.Message);
                }
            }
        }

        private async Task Connect(IReadOnlyDictionary<string, string> credentials, TaskCompletionSource<bool> responded)
        {
            using (_client)
            {
                HttpContent content = new FormUrlEncodedContent(credentials);
                SessionController.CheckForInternetConnection();
                // Setting Path replaces any path in the configured server address instead of
                // appending to it.
                string uri = new UriBuilder(_baseUrl) {Path = "/token"}.ToString();
                var response = await _client.PostAsync(uri, content);
                var responseString = await response.Content.ReadAsStringAsync();
                JObject result = JObject.Parse(responseString);
                // Credentials are saved when the reply has no error property, before CheckResponse
                // looks for an access token.
                if (result["error"] == null)
                {
                    Write(credentials["username"], credentials["password"]);
                }
                // Set before CheckResponse so a retry dialog opened there does not run into the
                // wait's timeout.
                responded.SetResult(true);
                CheckResponse(result);
            }
        }

        private void CheckResponse(JObject result)
        {
            try
            {
                // A reply without access_token counts as wrong credentials.
                Assert.IsTrue("You did not enter the right credentials. Please re-try to login with different credentials", result.GetValue("access_token") != null);
            }
            catch (ArgumentException e)
            {
                string errorDescription = GetErrorDescription(result);
                // The server's description is shown only when it mentions "Ribbon"; otherwise the
                // generic message above is used.
                string errorMessage = errorDescription.Contains("Ribbon") ? errorDescription : e.Message;
                _dialogService.ShowMessage(errorMessage);
                MyLogger.Debug(errorMessage);
                // Reopens the dialog on a pool thread and blocks until that new attempt, with its
                // own Connect, has finished.
                Task.Run(() => this.ShowDialog(_dialogService)).Wait();
                return;
            }
            SessionController.Status = string.Empty;
            ManageUserController.SetToken(result, Form.GetUsername());
        }

        // Extracts the error_description provided by the server as a property of the result JSON object
        private static string GetErrorDescription(JObject result)
        {
            // Returns an empty string when the property is absent, so the Contains check in
            // CheckResponse never sees null.
            return result.TryGetValue("error_description", out JToken errorDescription) ? errorDescription.ToString() : "";
        }

        private static Dictionary<string, string> GetCredentials(string username, string password, System.Windows.Forms.DialogResult isValid)
        {
            Assert.IsTrue("The user did not press OK", isValid == System.Windows.Forms.DialogResult.OK);
            return new Dictionary<string, string>
            {
                { "username", username },
                { "password", password },
                { "grant_type", "password" },
                { "scope",  UniqueInstallationKey.Value.ToString("B") }
            };
        }

        /// <summary>
        /// Creates the directory first so the write also works on a fresh install; each value is
        /// encrypted separately and stored as base64 inside a JSON object, overwriting any earlier
        /// file.
        /// </summary>
        private static void Write(string username, string password)
        {
            var installDirectory = FileData.GetDirectory();
            Directory.CreateDirectory(installDirectory);

            var logonInfo = new JObject
                {
                    { "username", EncryptString(username) },
                    { "password", EncryptString(password) }
                };

            string path = FileData.GetCredentialsPath();
            File.WriteAllText(path, logonInfo.ToString());
        }

        /// <summary>
        /// Returns empty fields when no file exists; a file that cannot be read or parsed is
        /// deleted and empty fields are returned.
        /// </summary>
        private static Dictionary<string, string> Read()
        {
            var path = FileData.GetCredentialsPath();

            var username = string.Empty;
            var password = string.Empty;

            try
            {
                if (!File.Exists(path)) return new Dictionary<string, string> { { "username", "" }, { "password", "" } };
                var jsonString = File.ReadAllText(path);
                var json = JObject.Parse(jsonString);
                // A missing property makes GetValue return null, and the resulting exception
                // reaches the catch, which deletes the file.
                username = DecryptString(json.GetValue("username").ToString());
                password = DecryptString(json.GetValue("password").ToString());
            }
            catch (Exception e)
            {
                MyLogger.Debug(e.Message);
                if (File.Exists(path)) File.Delete(path);
            }

            var data = new Dictionary<string, string>
            {
                {"username", username},
                {"password", password}
            };

            return data;
        }

        /// <summary>
        /// Protect and Unprotect must use the same bytes; if they change, every saved value
        /// decrypts to an empty string.
        /// </summary>
        private static readonly byte[] Entropy = System.Text.Encoding.Unicode.GetBytes("ENTROPY_PLACEHOLDER"); // Used for cyrptography
        private static readonly Logger MyLogger = LogManager.GetCurrentClassLogger();

        private static string EncryptString(string input)
        {
            // CurrentUser scope means only the same Windows user can decrypt the saved file.
            var encryptedData = ProtectedData.Protect(
                System.Text.Encoding.Unicode.GetBytes(input),
                Entropy,
                DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(encryptedData);
        }

        private static string DecryptString(string encryptedData)
        {
            try
            {
                var decryptedData = ProtectedData.Unprotect(
                    Convert.FromBase64String(encryptedData),
                    Entropy,
                    DataProtectionScope.CurrentUser);
                return System.Text.Encoding.Unicode.GetString(decryptedData);
            }
            catch
            {
                // Any failure, such as bad base64 or data protected for another user, gives an
                // empty field instead of an exception.
                return string.Empty;
            }
        }
    }
}
