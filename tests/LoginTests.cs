/*
 * Drives the sign-in flow inside a shared host fixture, from the ribbon button through the sign-in
 * dialog to the stored credentials file. Each test starts from the constructor's state: all
 * workbooks closed, a one-cell workbook open and the fixture's test server selected. The tests sit
 * in the "Host" collection, so xUnit gives them one shared fixture and runs them one after another
 * rather than in parallel. Stored credentials are checked through the credentials storage, and the
 * raw file is read through a reflected path helper so its text can be compared against the plain
 * password.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BellaTro.Ribbon.Login;
using BellaTro.Ribbon.Tests.Support;
using Newtonsoft.Json;
using Xunit;

namespace BellaTro.Ribbon.Tests
{
    [Collection("Host")]
    public class LoginTests
    {
        private readonly HostFixture _host;

        /// <summary>
        /// xUnit builds a new instance for every test, so this reset runs before each one; closing
        /// everything first keeps workbooks or dialogs left by an earlier test out of the next.
        /// </summary>
        public LoginTests(HostFixture host)
        {
            _host = host;
            _host.CloseAll();
            _host.Open("login.xlsx", wb => wb.AddWorksheet("Sheet1").Cell(1, 1).Value = 1);
            _host.UseServer(_host.Server.Url);
        }

        [Fact]
        public void AWrongPasswordAsksAgainAndARightOneIsStoredEncrypted()
        {
            // The click is queued with ClickLater, as wherever a dialog follows, so the test
            // thread stays free to wait for the sign-in form by its title.
            _host.ClickLater(Ids.AnalyzeNow);
            var login = _host.WaitForForm("Sign in");
            _host.Type(login, "UsernameField", HostFixture.User);
            _host.Type(login, "PasswordField", "wrong");
            _host.Press(login, "LoginButton");

            // A wrong password must bring up the failure message, and answering it must reopen the
            // sign-in form with the username kept, so only the password is typed again.
            Assert.Equal("The username and/or password was incorrect. Please try again.", _host.WaitForMessage("Login Failed", "The username"));
            _host.Answer("Login Failed");
            login = _host.WaitForForm("Sign in");
            Assert.Equal(HostFixture.User, _host.Find<TextBox>(login, "UsernameField").Text);
            _host.Type(login, "PasswordField", HostFixture.Password);
            _host.Press(login, "LoginButton");

            // Success is judged by the button caption turning to Reanalyze, which needs sign-in to
            // succeed and the analysis to finish.
            _host.WaitUntil(() => _host.Caption(Ids.AnalyzeNow) == "Reanalyze", 30, "the analysis");
            Assert.True(_host.Module.UserManager.UserIsLoggedIn);
            // The stored entry must give back the typed password and the server in use, while the
            // raw file text must not contain the password, showing it is kept only in encrypted
            // form.
            using (var storage = new CredentialsStorage())
            {
                Assert.Equal(HostFixture.Password, storage.GetCredentials().Password);
                Assert.Equal(_host.Server.Url, storage.GetCredentials().ServerName);
            }
            Assert.DoesNotContain(HostFixture.Password, File.ReadAllText(CredentialsPath()));
        }

        [Fact]
        public void CancellingTheLoginEndsTheAction()
        {
            _host.ClickLater(Ids.AnalyzeNow);
            var login = _host.WaitForForm("Sign in");
            // The Register link lies within its group box and the dialog, where it can be clicked.
            var register = _host.Find<LinkLabel>(login, "RegisterLink");
            // The link bounds are compared in client coordinates, taken to screen through the
            // link's parent and back into the dialog's client space.
            Assert.True(_host.Ui(() => register.Parent.ClientRectangle.Contains(register.Bounds)
                && login.ClientRectangle.Contains(login.RectangleToClient(register.Parent.RectangleToScreen(register.Bounds)))));
            _host.Answer("Sign in", DialogResult.Cancel);

            // With no state to wait on, a fixed half-second pause lets the cancelled action settle
            // before checking that the button is restored and nobody is signed in.
            Thread.Sleep(500);
            Assert.Equal("Analyze Now", _host.Caption(Ids.AnalyzeNow));
            Assert.True(_host.Enabled(Ids.AnalyzeNow));
            Assert.False(_host.Module.UserManager.UserIsLoggedIn);
        }

        [Fact]
        public void StoredCredentialsGiveATokenWithoutTheDialog()
        {
            _host.StoreCredentials(HostFixture.User, HostFixture.Password);

            // With credentials stored, GetTokenAsync must sign in by itself, and no sign-in form
            // may be open afterwards.
            var token = _host.Module.UserManager.GetTokenAsync().Result;

            Assert.True(_host.Server.Accounts.IsValid(token));
            Assert.DoesNotContain(_host.Forms(), f => f.Text == "Sign in");
        }

        [Fact]
        public void AnExpiredTokenIsRenewedFromTheStoredCredentials()
        {
            _host.StoreCredentials(HostFixture.User, HostFixture.Password);
            // A lifetime of 1 makes tokens expire fast; the finally block puts 3600 back because
            // the server is shared by the whole collection.
            _host.Server.Accounts.TokenLifetime = 1;
            try
            {
                var first = _host.Module.UserManager.GetTokenAsync().Result;
                Assert.True(_host.Module.UserManager.UserIsLoggedIn);
                // The 1200 ms pause has to outlast the lifetime of 1 for UserIsLoggedIn to turn
                // false and for the next call to fetch a different, valid token.
                Thread.Sleep(1200);

                Assert.False(_host.Module.UserManager.UserIsLoggedIn);
                var second = _host.Module.UserManager.GetTokenAsync().Result;
                Assert.NotEqual(first, second);
                Assert.True(_host.Server.Accounts.IsValid(second));
            }
            finally
            {
                _host.Server.Accounts.TokenLifetime = 3600;
            }
        }

        [Fact]
        public void CredentialsForAnotherServerFallBackToTheGenericEntry()
        {
            // Writes the credentials file directly as a JSON array of two encrypted entries: one
            // with an empty server name and one for another server.
            var generic = new UserCredentials { Username = "generic@example.com", Password = "g", ServerName = "" }.Encrypt();
            var other = new UserCredentials { Username = "other@example.com", Password = "o", ServerName = "https://other.example/" }.Encrypt();
            File.WriteAllText(CredentialsPath(), JsonConvert.SerializeObject(new[] { other, generic }));

            // Storage opened with a server name finds that server's entry; storage opened without
            // one falls back to the empty-server entry, and saving through it replaces what it
            // returns.
            using (var storage = new CredentialsStorage("https://other.example/"))
                Assert.Equal("other@example.com", storage.GetCredentials().Username);
            using (var storage = new CredentialsStorage())
            {
                Assert.Equal("generic@example.com", storage.GetCredentials().Username);
                storage.SaveCredentials(new UserCredentials { Username = HostFixture.User, Password = HostFixture.Password });
            }
            using (var storage = new CredentialsStorage())
            {
                Assert.Equal(HostFixture.User, storage.GetCredentials().Username);
                // Deleting the default entry must leave the other server's entry intact, after
                // which the default storage returns null.
                storage.DeleteCredentials();
            }
            using (var storage = new CredentialsStorage("https://other.example/"))
                Assert.Equal("other@example.com", storage.GetCredentials().Username);
            using (var storage = new CredentialsStorage())
                Assert.Null(storage.GetCredentials());
        }

        /// <summary>
        /// Reaches the credentials file path through reflection on a non-public nested type,
        /// calling its static GetCredentialsPath with no arguments.
        /// </summary>
        private static string CredentialsPath() => (string)typeof(CredentialsStorage)
            .GetNestedType("CredentialsFile", System.Reflection.BindingFlags.NonPublic)
            .GetMethod("GetCredentialsPath").Invoke(null, null);
    }
}
