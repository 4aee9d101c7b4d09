/*
 * Drives the Settings dialog and one server button from the ribbon, then checks what ends up in
 * the registry, the stored credentials and the login state. The constructor closes all workbooks,
 * opens one, and points the add-in at the fixture's server while logged out, so every dialog
 * starts with that custom address. Dialogs are opened with ClickLater and buttons pressed with
 * Press, both queued to the UI thread, because a modal dialog would block a waiting call. The test
 * thread then polls with WaitUntil.
 */
using System.Windows.Forms;
using BellaTro.Ribbon.Login;
using BellaTro.Ribbon.Settings;
using BellaTro.Ribbon.Tests.Support;
using Xunit;

namespace BellaTro.Ribbon.Tests
{
    [Collection("Host")]
    public class SettingsTests
    {
        private readonly HostFixture _host;

        public SettingsTests(HostFixture host)
        {
            _host = host;
            _host.CloseAll();
            _host.Open("settings.xlsx", wb => wb.AddWorksheet("Sheet1"));
            _host.UseServer(_host.Server.Url);
        }

        // Read on the UI thread: Mono's registry loses a write when another thread closes the same key meanwhile.
        private string SavedServer() => _host.Ui(() =>
        {
            using (var settings = new RibbonRegistrySettings()) return settings.GetServer();
        });

        /// <summary>
        /// Read on the UI thread for the same reason as SavedServer.
        /// </summary>
        private bool AutoUpdateSaved() => _host.Ui(() =>
        {
            using (var registry = new RibbonRegistrySettings()) return registry.AutomaticallyCheckForUpdates;
        });

        [Fact]
        public void AnInvalidAddressKeepsTheDialogOpenAndAValidOneIsSavedAndLogsOut()
        {
            _host.StoreCredentials(HostFixture.User, HostFixture.Password);
            // Storing credentials and fetching a token logs the user in before the dialog opens,
            // so the logout asserted at the end comes from saving the new address.
            _host.Module.UserManager.GetTokenAsync().Wait();
            // A second server sharing the same accounts on a free port supplies a valid address
            // that answers.
            var otherServer = new Server.BellaTroServer(_host.Server.Accounts, HostFixture.FreePort());
            otherServer.Start();
            try
            {
                _host.ClickLater(Ids.Settings);
                var settings = _host.WaitForForm("Settings");
                Assert.True(_host.Find<CheckBox>(settings, "customServerCheckBox").Checked);
                Assert.Equal(_host.Server.Url, _host.Find<TextBox>(settings, "serverAddressTextBox").Text);
                // The space makes the address invalid: OK shows the invalid-address label and
                // leaves the dialog open.
                _host.Type(settings, "serverAddressTextBox", "http://exa mple/");
                _host.Press(settings, "okButton");
                _host.WaitUntil(() => _host.Ui(() => _host.Find<Label>(settings, "serverAddressInvalidLabel").Visible));
                Assert.Contains(settings, _host.Forms());

                // The address is typed without a trailing slash while the wait below compares with
                // otherServer.Url, so the saved form is expected to match the server's own URL.
                _host.Type(settings, "serverAddressTextBox", otherServer.Url.TrimEnd('/'));
                _host.Ui(() => _host.Find<CheckBox>(settings, "AutoUpdateCheckbox").Checked = true);
                _host.Press(settings, "okButton");
                _host.WaitUntil(() => SavedServer() == otherServer.Url, 20, "the new server to be saved");

                Assert.True(AutoUpdateSaved());
                Assert.False(_host.Module.UserManager.UserIsLoggedIn);
            }
            finally
            {
                otherServer.Dispose();
                // The auto-update flag is reset in the shared registry so later tests do not start
                // with it ticked.
                _host.Ui(() => { using (var registry = new RibbonRegistrySettings()) registry.AutomaticallyCheckForUpdates = false; });
            }
        }

        [Fact]
        public void AnHttpAddressWhereNothingAnswersIsRefusedAfterTheHttpsTry()
        {
            _host.ClickLater(Ids.Settings);
            var settings = _host.WaitForForm("Settings");
            // FreePort stops its listener before returning, so nothing answers on this port; the
            // 20-second wait leaves time for the failed tries before the label appears.
            _host.Type(settings, "serverAddressTextBox", "http://127.0.0.1:" + HostFixture.FreePort());
            _host.Press(settings, "okButton");

            _host.WaitUntil(() => _host.Ui(() => _host.Find<Label>(settings, "serverAddressInvalidLabel").Visible), 20, "the invalid address label");
            Assert.Contains(settings, _host.Forms());
            _host.Answer("Settings", DialogResult.Cancel);
            // Cancelling keeps the address the constructor saved.
            Assert.Equal(_host.Server.Url, SavedServer());
        }

        [Fact]
        public void SavingWithTheDefaultServerUnchangedKeepsTheLogin()
        {
            _host.StoreCredentials(HostFixture.User, HostFixture.Password);
            _host.Module.UserManager.GetTokenAsync().Wait();
            // Clearing the custom server makes the dialog open on the default server with its box
            // unticked.
            _host.Ui(() => { using (var registry = new RibbonRegistrySettings()) registry.SaveCustomServer(null); });

            _host.ClickLater(Ids.Settings);
            var settings = _host.WaitForForm("Settings");
            Assert.False(_host.Ui(() => _host.Find<CheckBox>(settings, "customServerCheckBox").Checked));
            _host.Press(settings, "okButton");
            _host.WaitUntil(() => !_host.Forms().Contains(settings), 20, "the dialog to close");

            Assert.True(_host.Ui(() => _host.Module.UserManager.UserIsLoggedIn));
            // Saving with the default unchanged keeps the login and stores DefaultServer.
            Assert.Equal(RibbonRegistrySettings.DefaultServer, SavedServer());
        }

        [Fact]
        public void CancelKeepsTheOldSettings()
        {
            _host.ClickLater(Ids.Settings);
            var settings = _host.WaitForForm("Settings");
            _host.Ui(() => _host.Find<CheckBox>(settings, "customServerCheckBox").Checked = false);
            _host.Press(settings, "CancelButton1");
            _host.WaitUntil(() => !_host.Forms().Contains(settings), 20, "the dialog to close");

            Assert.Equal(_host.Server.Url, SavedServer());
        }

        [Fact]
        public void ForgettingTheCredentialsLogsOutAndDeletesThem()
        {
            _host.StoreCredentials(HostFixture.User, HostFixture.Password);
            _host.Module.UserManager.GetTokenAsync().Wait();

            _host.ClickLater(Ids.Settings);
            var settings = _host.WaitForForm("Settings");
            Assert.True(_host.Ui(() => _host.Find<LinkLabel>(settings, "ForgetLoginCredentialsLink").Visible));
            _host.Press(settings, "ForgetLoginCredentialsLink");
            // The confirmation is accepted with OK; the Settings dialog stays open and is saved
            // afterwards.
            _host.Answer("Forget login credentials");
            _host.WaitUntil(() => !_host.Module.UserManager.UserIsLoggedIn, 20, "the logout");
            // The custom address the link checked is not saved once the box is unticked.
            _host.Ui(() => _host.Find<CheckBox>(settings, "customServerCheckBox").Checked = false);
            _host.Press(settings, "okButton");
            _host.WaitUntil(() => SavedServer() == RibbonRegistrySettings.DefaultServer, 20, "the default server to be saved");

            // After the forget, the credentials storage returns null.
            using (var storage = new CredentialsStorage()) Assert.Null(storage.GetCredentials());
        }

        [Fact]
        public void CheckNowSaysTheAddinIsUpToDate()
        {
            _host.ClickLater(Ids.Settings);
            var settings = _host.WaitForForm("Settings");
            _host.Press(settings, "CheckNowButton");

            Assert.Equal("The BellaTro add-in is up-to-date.", _host.WaitForMessage("BellaTro Ribbon Updater", "The BellaTro"));
            // The updater's message box is answered first, then the still-open Settings dialog is
            // cancelled.
            _host.Answer("BellaTro Ribbon Updater");
            _host.Answer("Settings", DialogResult.Cancel);
        }

        [Fact]
        public void AServerButtonWithoutAConnectionOnlyWarns()
        {
            var closed = "http://127.0.0.1:" + HostFixture.FreePort() + "/";
            // UseServer saves an address on a port where nothing listens and logs out, so the
            // Analyze Now click has no server to reach.
            _host.UseServer(closed);

            _host.ClickLater(Ids.AnalyzeNow);

            Assert.StartsWith("Cannot establish a connection to the BellaTro server " + closed, _host.WaitForMessage("No Connection", "Cannot"));
            _host.Answer("No Connection");
            // The click only warns: no Sign in window opens and the button keeps its caption.
            Assert.DoesNotContain(_host.Forms(), f => f.Text == "Sign in");
            Assert.Equal("Analyze Now", _host.Caption(Ids.AnalyzeNow));
        }
    }
}
