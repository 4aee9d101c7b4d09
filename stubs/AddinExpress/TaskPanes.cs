// Stand-in for Add-in Express's Excel task panes (AddinExpress.XL): panes are forms docked in
// Excel's window at the side their collection item names, created from the item's class name.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using AddinExpress.MSO;

namespace AddinExpress.XL
{
    public enum ADXExcelTaskPanePosition { Left, Top, Right, Bottom }
    public enum ADXRegionBorderStyle { None, Single }
    public enum ADXExcelSplitter { None, Standard }

    public class ADXBeforeTaskPaneShowEventArgs : EventArgs { }

    public class ADXAfterTaskPaneHideEventArgs : EventArgs { }

    public delegate void ADXBeforeTaskPaneShowEventHandler(object sender, ADXBeforeTaskPaneShowEventArgs e);
    public delegate void ADXAfterTaskPaneHideEventHandler(object sender, ADXAfterTaskPaneHideEventArgs e);

    public class ADXExcelTaskPanesManager : Component
    {
        public ADXExcelTaskPanesManager(IContainer container)
        {
            container.Add(this);
        }

        public List<ADXExcelTaskPanesCollectionItem> Items { get; } = new List<ADXExcelTaskPanesCollectionItem>();

        public void SetOwner(ADXAddinModule module) => Items.ForEach(item => item.Module = module);
    }

    public class ADXExcelTaskPanesCollectionItem : Component
    {
        public ADXExcelTaskPanesCollectionItem(IContainer container)
        {
            container.Add(this);
        }

        internal ADXAddinModule Module { get; set; }
        /// <summary>
        /// The minimize, hide, header, close button, border and splitter settings are only stored
        /// in this stub and do not change the docked form, while Add-in Express applies them to the
        /// pane it shows.
        /// </summary>
        public bool IsMinimizedStateAllowed { get; set; } = true;
        public bool IsHiddenStateAllowed { get; set; } = true;
        public bool AlwaysShowHeader { get; set; }
        public bool CloseButton { get; set; }
        public ADXExcelTaskPanePosition Position { get; set; } = ADXExcelTaskPanePosition.Right;
        public ADXRegionBorderStyle RegionBorder { get; set; }
        public ADXExcelSplitter Splitter { get; set; }
        public string TaskPaneClassName { get; set; }
        public ADXExcelTaskPane TaskPaneInstance { get; private set; }

        /// <summary>Creates the pane (hidden) from TaskPaneClassName and docks it in Excel's window.</summary>
        public ADXExcelTaskPane CreateTaskPaneInstance()
        {
            var window = Module.Window;
            if (window.InvokeRequired)
            {
                return (ADXExcelTaskPane)window.Invoke((Func<ADXExcelTaskPane>)CreateTaskPaneInstance);
            }
            var pane = (ADXExcelTaskPane)Activator.CreateInstance(Module.GetType().Assembly.GetType(TaskPaneClassName, true));
            window.DockPane(pane, Position == ADXExcelTaskPanePosition.Right ? DockStyle.Right
                : Position == ADXExcelTaskPanePosition.Left ? DockStyle.Left
                : Position == ADXExcelTaskPanePosition.Top ? DockStyle.Top : DockStyle.Bottom);
            return TaskPaneInstance = pane;
        }
    }

    /// <summary>
    /// A task pane. Show raises ADXBeforeTaskPaneShow first, and a Hide from that handler keeps the
    /// pane hidden; Hide raises ADXAfterTaskPaneHide. Both may be called from any thread.
    /// </summary>
    public class ADXExcelTaskPane : Form
    {
        private bool _shown, _showing, _cancelled;

        public event ADXBeforeTaskPaneShowEventHandler ADXBeforeTaskPaneShow;
        public event ADXAfterTaskPaneHideEventHandler ADXAfterTaskPaneHide;

        public new bool Visible
        {
            get => _shown;
            set { if (value) Show(); else Hide(); }
        }

        public new void Show() => OnUi(() =>
        {
            _showing = true;
            _cancelled = false;
            ADXBeforeTaskPaneShow?.Invoke(this, new ADXBeforeTaskPaneShowEventArgs());
            _showing = false;
            if (_cancelled) return;
            _shown = base.Visible = true;
        });

        public new void Hide() => OnUi(() =>
        {
            if (_showing)
            {
                _cancelled = true;
                return;
            }
            if (!_shown) return;
            _shown = base.Visible = false;
            ADXAfterTaskPaneHide?.Invoke(this, new ADXAfterTaskPaneHideEventArgs());
        });

        private void OnUi(Action action)
        {
            if (InvokeRequired) Invoke(action); else action();
        }
    }
}
