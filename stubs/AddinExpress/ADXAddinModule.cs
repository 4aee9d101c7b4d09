// Stand-in for Add-in Express's add-in module (AddinExpress.MSO.ADXAddinModule) and the host's part
// of it: Connect creates the module as Excel would load the add-in, raises AddinInitialize and
// AddinStartupComplete, renders the ribbon, handles keyboard shortcuts, sends handler errors to
// OnError and raises AddinFinalize when Excel's window closes.
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinExpress.MSO
{
    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
    public delegate void ADXError_EventHandler(ADXErrorEventArgs e);

    public class ADXErrorEventArgs : EventArgs
    {
        internal ADXErrorEventArgs(Exception error)
        {
            ADXError = error;
        }

        public Exception ADXError { get; }
        public bool Handled { get; set; }
    }

    public class ADXClickTwiceVersionInfo
    {
        internal ADXClickTwiceVersionInfo(Version version)
        {
            Version = version;
        }

        public Version Version { get; }
    }

    public class ADXAddinModule : Component
    {
        public ADXAddinModule()
        {
            CurrentInstance = this;
        }

        public static ADXAddinModule CurrentInstance { get; private set; }

        public event ADXEvents_EventHandler AddinInitialize;
        public event ADXEvents_EventHandler AddinStartupComplete;
        public event ADXEvents_EventHandler AddinFinalize;
        public event ADXError_EventHandler OnError;

        public object HostApplication { get; private set; }
        public string AddinName { get; set; }
        public bool HandleShortcuts { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }

        internal Excel.ExcelWindow Window => ((Excel.Application)HostApplication).MainWindow;

        public virtual IContainer GetContainer() => null;

        /// <summary>COM registration; there is no COM here, so the host loads the module by its type.</summary>
        public static void ADXRegister(Type t) { }

        public static void ADXUnregister(Type t) { }

        /// <summary>
        /// The update service cannot be had here: it knows no version newer than the running one, so
        /// there is never an update path.
        /// </summary>
        public string CheckForMSIUpdates(string url, string curVersion, string lang, out ADXClickTwiceVersionInfo versionInfo)
        {
            versionInfo = new ADXClickTwiceVersionInfo(new Version(curVersion));
            return "";
        }

        /// <summary>Loads the add-in module of the given type into Excel, as Excel does at its start.</summary>
        public static ADXAddinModule Connect(Type moduleType, Excel.Application excel)
        {
            var module = (ADXAddinModule)Activator.CreateInstance(moduleType);
            module.HostApplication = excel;
            module.Run(() => module.AddinInitialize?.Invoke(module, EventArgs.Empty));
            RibbonView.Render(module, module.Window.RibbonArea);
            var shortcuts = module.GetContainer().Components.OfType<ADXKeyboardShortcut>().ToList();
            module.Window.ShortcutKey += keys =>
            {
                var shortcut = module.HandleShortcuts ? shortcuts.FirstOrDefault(k => k.Keys == keys) : null;
                if (shortcut != null) module.Run(shortcut.Raise);
                return shortcut != null;
            };
            module.Window.FormClosed += (s, e) => module.Run(() => module.AddinFinalize?.Invoke(module, EventArgs.Empty));
            module.Run(() => module.AddinStartupComplete?.Invoke(module, EventArgs.Empty));
            return module;
        }

        /// <summary>
        /// Runs add-in code; an exception goes to OnError, as Add-in Express does. The code runs in the
        /// module's context, so what it hands back to Excel's UI thread (the rest of an async handler,
        /// or the exception that ends it) runs here too.
        /// </summary>
        internal void Run(Action action)
        {
            var excel = SynchronizationContext.Current;
            if (excel != null && !(excel is HandlerContext))
            {
                SynchronizationContext.SetSynchronizationContext(new HandlerContext(this, excel));
            }
            try
            {
                action();
            }
            catch (Exception e)
            {
                RaiseError(e);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(excel);
            }
        }

        /// <summary>Excel's UI thread, as the add-in's handlers see it: posted work runs through Run.</summary>
        private sealed class HandlerContext : SynchronizationContext
        {
            private readonly ADXAddinModule _module;
            private readonly SynchronizationContext _excel;

            public HandlerContext(ADXAddinModule module, SynchronizationContext excel)
            {
                _module = module;
                _excel = excel;
            }

            public override void Post(SendOrPostCallback d, object state) => _excel.Post(s => _module.Run(() => d(s)), state);

            public override void Send(SendOrPostCallback d, object state) => _excel.Send(d, state);

            public override SynchronizationContext CreateCopy() => this;
        }

        private void RaiseError(Exception e)
        {
            var args = new ADXErrorEventArgs(e);
            OnError?.Invoke(args);
            if (!args.Handled)
            {
                MessageBox.Show(e.Message, AddinName);
            }
        }
    }
}
