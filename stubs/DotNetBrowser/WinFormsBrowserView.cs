// Stand-in for DotNetBrowser's WinForms view: an address box, the loaded page as text and the
// page's links, which open like a followed link (a registered scheme goes to its handler).
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace DotNetBrowser.WinForms
{
    public class WinFormsBrowserView : UserControl
    {
        private readonly Browser _browser;
        private readonly TextBox _address = new TextBox { Dock = DockStyle.Fill, Name = "address" };
        private readonly TextBox _page = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Name = "page" };
        private readonly ListBox _links = new ListBox { Dock = DockStyle.Bottom, Height = 120, Name = "links" };

        public WinFormsBrowserView(Browser browser)
        {
            _browser = browser;
            Dock = DockStyle.Fill;
            var go = new Button { Text = "Go", Dock = DockStyle.Right, Width = 50 };
            var bar = new Panel { Dock = DockStyle.Top, Height = 26, Padding = new Padding(2, 2, 44, 2) };
            bar.Controls.Add(_address);
            bar.Controls.Add(go);
            Controls.Add(_page);
            Controls.Add(_links);
            Controls.Add(bar);
            go.Click += (s, e) => _browser.LoadURL(_address.Text);
            _address.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) _browser.LoadURL(_address.Text); };
            _links.DoubleClick += (s, e) => { if (_links.SelectedItem is string link) _browser.LoadURL(link); };
            _browser.Loaded += OnLoaded;
        }

        private Tuple<string, string> _loaded;

        /// <summary>Shows what the browser loaded, also while the view is not on screen yet.</summary>
        private void OnLoaded(string url, string text)
        {
            _loaded = Tuple.Create(url, text);
            if (IsDisposed) return;
            if (IsHandleCreated) BeginInvoke((Action)ShowLoaded); else ShowLoaded();
        }

        private void ShowLoaded()
        {
            if (_loaded == null) return;
            var url = _loaded.Item1;
            var text = _loaded.Item2;
            _address.Text = url;
            _page.Text = url + "\r\n" + text;
            _links.Items.Clear();
            // Links here come only from quoted href attributes found in the raw response text,
            // while DotNetBrowser's view shows the rendered page and follows a link when it is
            // clicked.
            foreach (Match m in Regex.Matches(text, @"href\s*=\s*[""']([^""']+)[""']", RegexOptions.IgnoreCase))
            {
                var link = System.Net.WebUtility.HtmlDecode(m.Groups[1].Value);
                _links.Items.Add(link.Contains("://") ? link : new Uri(new Uri(url), link).ToString());
            }
        }

        protected override void Dispose(bool disposing)
        {
            _browser.Loaded -= OnLoaded;
            base.Dispose(disposing);
        }
    }
}
