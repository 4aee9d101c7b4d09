/*
 * Owns a heavyweight DotNetBrowser view hosted in a parent control and loads section URLs into it.
 * SetParent must come before the first LoadUrl, because LoadUrl builds the browser lazily and adds
 * its view to that parent. The browser context is static, so every wrapper shares it along with
 * its registered "ralbevel" protocol handler. Dispose removes and frees the view and browser; a
 * later LoadUrl then builds them again.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DotNetBrowser;
using DotNetBrowser.WinForms;
using NLog;
using StorageType = DotNetBrowser.StorageType;

namespace BellaTro.Ribbon.BrowserWindow
{
    internal class BrowserWrapper : IDisposable
    {
        /// <summary>
        /// Shared by all wrappers; storage type is set to memory.
        /// </summary>
        private static readonly BrowserContext BrowserContext = new BrowserContext(new BrowserContextParams("data-dir") {StorageType = StorageType.MEMORY});
        private static readonly string DefaultUserAgentString = "Mozilla/5.0 (Windows NT 10.0) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/64.0.3282.24 Safari/537.36";
        private static readonly Logger MyLogger = LogManager.GetCurrentClassLogger();
        private Browser _browser;
        private WinFormsBrowserView _browserView;
        /// <summary>
        /// The section last passed to LoadUrl; used to decide whether a running load must be
        /// stopped.
        /// </summary>
        private RalbevelAppSection _currentRalbevelAppSection;
        private Control _parent;

        public void Dispose()
        {
            if (_browserView != null && _parent?.Controls.Contains(_browserView) == true)
            {
                _parent.Controls.Remove(_browserView);
            }

            // The view is disposed before the browser it wraps, and both fields are nulled so
            // LoadUrl sees _browserView == null and rebuilds.
            _browserView?.Dispose();
            _browser?.Dispose();
            _browser = null;
            _browserView = null;
            
            GC.SuppressFinalize(this);
        }

        private static Version GetAssemblyVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void InitializeBrowser()
        {
            try
            {
                InitializeBrowserInternal();
            }
            catch (Exception e)
            {
                MyLogger.Error(e);
                throw;
            }
        }

        private void InitializeBrowserInternal()
        {
            MyLogger.Trace("InitializeBrowserInternal");
            // Sets the user agent before the browser is created.
            ModifyUserAgentString();
            
            // ToArray snapshots the views first, since removing from Controls while enumerating it
            // would change the collection being read.
            foreach (var browserView in _parent.Controls.OfType<WinFormsBrowserView>().ToArray())
            {
                _parent.Controls.Remove(browserView);
            }

            _browserView?.Dispose();
            _browser?.Dispose();
            _browser = DotNetBrowser.BrowserFactory.Create(BrowserContext, BrowserType.HEAVYWEIGHT);
            _browser.LoadHandler = new RalbevelLoadHandler();
            MyLogger.Trace($"browser.Context.ProtocolService.Contains(ralbevel) = {_browser.Context.ProtocolService.Contains("ralbevel")}");
            // The context is static and outlives each browser, so the handler is registered only
            // on the first initialization.
            if (!_browser.Context.ProtocolService.Contains("ralbevel"))
            {
                _browser.Context.ProtocolService.Register("ralbevel", new RalbevelProtocolHandler());
            }

            _browserView = new WinFormsBrowserView(_browser);
            _parent.Controls.Add(_browserView);
        }

        public bool IsRequestForNewRalbevelAppSection(RalbevelAppSection requestedSection)
        {
            return requestedSection != _currentRalbevelAppSection;
        }

        public void LoadUrl(RalbevelAppSection ralbevelAppSection, string url)
        {
            // Shortens long URLs for the log: a 300-character URL keeps its first 100 and last 40
            // characters around "...", 143 in all; a URL under 140 characters does not match and
            // is logged whole.
            MyLogger.Trace($"{nameof(BrowserWrapper)}.{nameof(LoadUrl)}({ralbevelAppSection}, \"{Regex.Replace(url, "(^.{100}).*(.{40}$)", "$1...$2")}\")");
            if (_browserView == null)
            {
                InitializeBrowser();
            }

            // A load in progress is stopped only when switching sections; reloading the same
            // section goes straight to LoadURL.
            if (IsRequestForNewRalbevelAppSection(ralbevelAppSection))
            {
                _browser.Stop();
            }

            _currentRalbevelAppSection = ralbevelAppSection;
            _browser.LoadURL(url);
        }

        private static void ModifyUserAgentString()
        {
            var additional = $"Ribbon/{GetAssemblyVersion()}";
            BrowserPreferences.SetUserAgent(string.Join(" ", DefaultUserAgentString, additional));
        }

        public BrowserWrapper SetParent(Control parent)
        {
            _parent = parent;
            // Returns this so creation and SetParent can be chained.
            return this;
        }

        private class RalbevelLoadHandler : DefaultLoadHandler
        {
            public override bool OnCertificateError(CertificateErrorParams errorParams)
            {
                return base.OnCertificateError(errorParams);
            }
        }
    }
}
