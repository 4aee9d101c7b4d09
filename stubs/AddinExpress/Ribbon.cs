// Stand-in for Add-in Express's ribbon components (AddinExpress.MSO): plain components whose
// property changes are shown by the ribbon that ADXAddinModule renders in Excel's window.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
    public enum ADXRibbons { msrExcelWorkbook }
    public enum ADXRibbonXControlSize { Regular, Large }
    public enum ADXOfficeHostApp { ohaExcel }

    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);
    public delegate void ADXAction_EventHandler(object sender);

    public interface IRibbonControl
    {
        string Id { get; }
    }

    public abstract class ADXRibbonControl : Component, IRibbonControl
    {
        private string _caption;
        private bool _enabled = true, _visible = true;

        protected ADXRibbonControl(IContainer container)
        {
            container.Add(this);
        }

        /// <summary>Raised after a property that the ribbon shows has changed.</summary>
        internal event Action Changed;

        public string Id { get; set; }
        public ADXRibbons Ribbons { get; set; }
        /// <summary>
        /// The transparent color is only stored in this stub and no button image uses it, while
        /// Add-in Express applies it to the button images it draws on the Office ribbon.
        /// </summary>
        public Color ImageTransparentColor { get; set; }
        public List<ADXRibbonControl> Controls { get; } = new List<ADXRibbonControl>();
        public string Caption { get => _caption; set => Set(ref _caption, value); }
        public bool Enabled { get => _enabled; set => Set(ref _enabled, value); }
        public bool Visible { get => _visible; set => Set(ref _visible, value); }

        protected void Set<T>(ref T field, T value)
        {
            field = value;
            Changed?.Invoke();
        }

        public override string ToString() => Id;
    }

    public class ADXRibbonTab : ADXRibbonControl
    {
        public ADXRibbonTab(IContainer container) : base(container) { }
    }

    public class ADXRibbonGroup : ADXRibbonControl
    {
        public ADXRibbonGroup(IContainer container) : base(container) { }

        /// <summary>
        /// AutoScale is only stored in this stub and has no effect on how the group is drawn.
        /// </summary>
        public bool AutoScale { get; set; }
    }

    public class ADXRibbonLabel : ADXRibbonControl
    {
        public ADXRibbonLabel(IContainer container) : base(container) { }
    }

    public class ADXRibbonButton : ADXRibbonControl
    {
        private int _image;
        private ImageList _imageList;

        public ADXRibbonButton(IContainer container) : base(container) { }

        public event ADXRibbonOnAction_EventHandler OnClick;

        public int Image { get => _image; set => Set(ref _image, value); }
        public ImageList ImageList { get => _imageList; set => Set(ref _imageList, value); }
        /// <summary>
        /// Size is only stored in this stub, so every button is drawn at the same 70 by 68 pixels,
        /// while Add-in Express gives large and regular buttons their different Office ribbon
        /// sizes.
        /// </summary>
        public ADXRibbonXControlSize Size { get; set; }

        internal void Click() => OnClick?.Invoke(this, this, false);
    }

    public class ADXKeyboardShortcut : Component
    {
        public ADXKeyboardShortcut(IContainer container)
        {
            container.Add(this);
        }

        public event ADXAction_EventHandler Action;

        public string ShortcutText { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }

        /// <summary>"Ctrl+Shift+T" as WinForms key data.</summary>
        internal Keys Keys
        {
            get
            {
                var keys = Keys.None;
                foreach (var part in ShortcutText.Split('+'))
                {
                    keys |= part == "Ctrl" ? Keys.Control : (Keys)Enum.Parse(typeof(Keys), part, true);
                }
                return keys;
            }
        }

        internal void Raise() => Action?.Invoke(this);
    }

    /// <summary>Draws the module's ribbon tabs in Excel's window and keeps them in step.</summary>
    internal static class RibbonView
    {
        public static void Render(ADXAddinModule module, Control area)
        {
            var tabs = new TabControl { Dock = DockStyle.Fill };
            foreach (var component in module.GetContainer().Components)
            {
                if (!(component is ADXRibbonTab tab)) continue;
                var page = new TabPage(tab.Caption) { Name = tab.Id };
                var groups = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false, AutoScroll = true };
                foreach (var group in tab.Controls)
                {
                    bool labels = group.Controls.TrueForAll(c => c is ADXRibbonLabel);
                    var box = new GroupBox { Text = group.Caption, Name = group.Id, Size = new Size(labels ? 150 : 12 + 74 * group.Controls.FindAll(c => c.Visible).Count, 104) };
                    var items = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false, FlowDirection = labels ? FlowDirection.TopDown : FlowDirection.LeftToRight };
                    foreach (var item in group.Controls) items.Controls.Add(Render(module, item));
                    box.Controls.Add(items);
                    groups.Controls.Add(box);
                }
                page.Controls.Add(groups);
                tabs.TabPages.Add(page);
            }
            area.Controls.Add(tabs);
        }

        private static Control Render(ADXAddinModule module, ADXRibbonControl item)
        {
            Control control;
            if (item is ADXRibbonButton button)
            {
                var view = new Button { Size = new Size(70, 68), Font = new Font(FontFamily.GenericSansSerif, 7.5f), TextImageRelation = TextImageRelation.ImageAboveText, FlatStyle = FlatStyle.Flat };
                view.FlatAppearance.BorderSize = 0;
                view.Click += (s, e) => module.Run(button.Click);
                control = view;
            }
            else
            {
                control = new Label { AutoSize = true, Font = new Font(FontFamily.GenericSansSerif, 7.5f) };
            }
            control.Name = item.Id;
            void Show()
            {
                control.Text = item.Caption;
                control.Enabled = item.Enabled;
                control.Visible = item.Visible;
                if (item is ADXRibbonButton b && control is Button v)
                {
                    v.ImageList = b.ImageList;
                    v.ImageIndex = b.Image;
                }
            }
            Show();
            item.Changed += () =>
            {
                if (control.InvokeRequired) control.BeginInvoke((Action)Show); else Show();
            };
            return control;
        }
    }
}
