using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BellaTro.Ribbon.Login;
using BellaTro.Ribbon.Settings;
using BellaTro.Server;
using ClosedXML.Excel;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace BellaTro.Ribbon.Tests.Support
{
    [CollectionDefinition("Host")]
    public class HostCollection : ICollectionFixture<HostFixture> { }

    /// <summary>
    /// Excel (the stand-in) with the add-in loaded by the host program, on its own UI thread, in a
    /// home folder of its own, so the registry, stored credentials and My Documents start empty.
    /// </summary>
    public sealed class HostFixture : IDisposable
    {
        private readonly Thread _ui;

        public HostFixture()
        {
            Home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bellatro-tests-" + Guid.NewGuid().ToString("N"))).FullName;
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, ".local/share"));
            // Mono keeps HKEY_CURRENT_USER under the home it read at start, so it is pointed here.
            typeof(Microsoft.Win32.Registry).Assembly.GetType("Microsoft.Win32.KeyHandler")
                .GetField("user_store", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .SetValue(null, Path.Combine(Home, ".mono/registry"));
            Environment.SetEnvironmentVariable("BROWSER", WriteScript("browser", "echo \"$@\" >> \"" + Path.Combine(Home, "opened.txt") + "\""));
            var started = new ManualResetEventSlim();
            _ui = new Thread(() =>
            {
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                Excel = BellaTro.Host.Program.Start();
                started.Set();
                Application.Run(Excel.MainWindow);
            });
            _ui.SetApartmentState(ApartmentState.STA);
            _ui.IsBackground = true;
            _ui.Start();
            started.Wait();
            Server = new BellaTroServer(new Accounts(new Dictionary<string, string> { { User, Password } }), FreePort())
            {
                StepTime = TimeSpan.FromMilliseconds(200)
            };
            Server.Start();
        }

        public const string User = "ann@example.com", Password = "s3cret";

        /// <summary>The server stand-in, on a free port of 127.0.0.1.</summary>
        public BellaTroServer Server { get; }

        public static int FreePort()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Points the add-in at a server, logged out and without stored credentials.</summary>
        public void UseServer(string url) => Ui(() =>
        {
            using (var settings = new RibbonRegistrySettings()) settings.SaveCustomServer(url);
            Module.UserManager.Logout(false, url);
        });

        /// <summary>What a successful login leaves behind: the credentials stored for the server.</summary>
        public void StoreCredentials(string user, string password)
        {
            using (var storage = new CredentialsStorage()) storage.SaveCredentials(new UserCredentials { Username = user, Password = password });
        }

        public T Find<T>(Form form, string name) where T : Control => Ui(() => (T)form.Controls.Find(name, true).Single());

        public void Type(Form form, string name, string text) => Ui(() => Find<Control>(form, name).Text = text);

        /// <summary>Clicks a button or link of a dialog without waiting for what the click opens.</summary>
        public void Press(Form form, string name) => Excel.MainWindow.BeginInvoke((Action)(() =>
        {
            var control = form.Controls.Find(name, true).Single();
            if (control is Button button) button.PerformClick();
            else control.GetType().GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }));

        /// <summary>Waits for a message box whose text starts with the given words and returns the text.</summary>
        public string WaitForMessage(string title, string startsWith)
        {
            Form box = null;
            WaitUntil(() => (box = Forms().FirstOrDefault(f => f.Text == title && f.GetType().Name == "MessageBoxForm" && MessageOf(f).StartsWith(startsWith))) != null, 20, "the message " + startsWith);
            return MessageOf(box);
        }

        public string Home { get; }
        public Excel.Application Excel { get; private set; }
        internal AddinModule Module => AddinModule.CurrentInstance;

        /// <summary>What Process.Start handed to the desktop's opener (xdg-open, through $BROWSER).</summary>
        public string[] Opened => File.Exists(Path.Combine(Home, "opened.txt")) ? File.ReadAllLines(Path.Combine(Home, "opened.txt")) : new string[0];

        private string WriteScript(string name, string body)
        {
            var path = Path.Combine(Home, name);
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + path).WaitForExit();
            return path;
        }

        public T Ui<T>(Func<T> func) => (T)Excel.MainWindow.Invoke(func);

        public void Ui(Action action) => Excel.MainWindow.Invoke(action);

        /// <summary>Runs on the UI thread without waiting, for an action that opens a dialog.</summary>
        public void Later(Action action) => Excel.MainWindow.BeginInvoke(action);

        /// <summary>Writes an .xlsx made by the test and opens it in Excel as a user would.</summary>
        public Excel.Workbook Open(string name, Action<XLWorkbook> build)
        {
            var path = Path.Combine(Home, name);
            using (var workbook = new XLWorkbook())
            {
                build(workbook);
                using (var file = File.Create(path)) workbook.SaveAs(file);
            }
            return Ui(() => Excel.Workbooks.Open(path));
        }

        /// <summary>Closes every workbook, answering whatever the close asks.</summary>
        public void CloseAll()
        {
            foreach (var form in Forms().Where(f => f.Modal)) Ui(() => form.DialogResult = DialogResult.Cancel);
            Ui(() => { foreach (Excel.Workbook wb in Excel.Workbooks) wb.Close(); });
        }

        private Control Ribbon(string id) => Excel.MainWindow.RibbonArea.Controls.Find(id, true).Single();

        public void Click(string id) => Ui(() => ((Button)Ribbon(id)).PerformClick());

        /// <summary>Clicks without waiting, for a button whose handler opens a dialog.</summary>
        public void ClickLater(string id) => Excel.MainWindow.BeginInvoke((Action)(() => ((Button)Ribbon(id)).PerformClick()));

        public string Caption(string id) => Ui(() => Ribbon(id).Text);

        public bool Enabled(string id) => Ui(() => Ribbon(id).Enabled);

        public bool Shown(string id) => Ui(() => Ribbon(id).Visible);

        public int Image(string id) => Ui(() => ((Button)Ribbon(id)).ImageIndex);

        /// <summary>Presses a key combination in Excel's window.</summary>
        public void PressKeys(Keys keys) => Excel.MainWindow.BeginInvoke((Action)(() =>
            typeof(Form).GetMethod("ProcessCmdKey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(Excel.MainWindow, new object[] { new Message(), keys })));

        public List<Form> Forms() => Ui(() => Application.OpenForms.Cast<Form>().ToList());

        /// <summary>Waits for a window (dialog or message box) with this title.</summary>
        public Form WaitForForm(string title, int seconds = 20)
        {
            Form form = null;
            WaitUntil(() => (form = Forms().FirstOrDefault(f => f.Text == title && f.Visible)) != null, seconds, "a window titled " + title);
            return form;
        }

        /// <summary>Answers a message box or dialog as if the user clicked the button.</summary>
        public void Answer(string title, DialogResult result = DialogResult.OK)
        {
            var form = WaitForForm(title);
            Ui(() => form.DialogResult = result);
            WaitUntil(() => !Forms().Contains(form), 20, title + " to close");
        }

        /// <summary>The text of a message box (Mono draws it, so it is read from the form).</summary>
        public string MessageOf(Form messageBox) =>
            Ui(() => (string)messageBox.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(messageBox));

        public void WaitUntil(Func<bool> condition, int seconds = 20, string what = "the condition")
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end) throw new TimeoutException("Timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            Server.Dispose();
            Ui(() => Excel.MainWindow.Close());
            try { Directory.Delete(Home, true); } catch (IOException) { }
        }
    }
}
