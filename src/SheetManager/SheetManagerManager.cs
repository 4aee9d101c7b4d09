/*
 * Tracks the sheet-manager task pane for one workbook, capturing the session's current workbook,
 * worksheet and active window when constructed. Toggle either hides the shared pane or shows it
 * and builds a fresh SheetManagerTableBuilder over the pane's SheetTable control. Activate
 * restores FormState on the pane and redraws the visibility rows. The switch methods use the
 * builder without a null check, so Toggle must have shown the pane first.
 */
using System;
using BellaTro.Ribbon.Session;
using Task = System.Threading.Tasks.Task;
using DrawingSize = System.Drawing.Size;
using PointF = System.Drawing.PointF;

namespace BellaTro.Ribbon.SheetManager
{
    internal class SheetManagerManager : SessionableBase, IDisposable
    {
        private SheetManagerTableBuilder _tableBuilder;
        public SheetManagerState FormState = new SheetManagerState();

        public SheetManagerManager(SessionManager sessionManager) : base(sessionManager)
        {
            Workbook = SessionManager.CurrentWorkbook;
            Sheet = SessionManager.CurrentWorksheet;
            Window = SessionManager.CurrentWorksheet.Application.ActiveWindow;
        }

        public Microsoft.Office.Interop.Excel.Worksheet Sheet { get; set; }
        public Microsoft.Office.Interop.Excel.Window Window { get; set; }
        public Microsoft.Office.Interop.Excel.Workbook Workbook { get; set; }

        public void Dispose()
        {
            // Only drops references; the pane is left as it is and the builder is kept.
            Workbook = null;
            Sheet = null;
            Window = null;
            FormState = null;
        }

        public void Activate()
        {
            // Invoke blocks until the add-in dispatcher has run the update, which touches the
            // pane's controls.
            AddinModule.CurrentInstance.Dispatcher.Invoke(() =>
            {
                AddinModule.CurrentInstance.SheetManagerTaskPane.SetState(FormState);
                _tableBuilder?.ShowVisibilityPanel();
            });
        }

        public void Deactivate()
        {
        }

        public void SwitchToSheetProtection()
        {
            _tableBuilder.ShowProtectionPanel();
        }

        public void SwitchToSheetVisibility()
        {
            _tableBuilder.ShowVisibilityPanel();
        }

        public void Toggle()
        {
            var taskPane = AddinModule.CurrentInstance.SheetManagerTaskPane;

            if (taskPane.Visible)
            {
                taskPane.Hide();
            }
            else
            {
                taskPane.Display();
                taskPane.RefreshView();

                // The search includes nested controls, and indexing [0] throws if none is named
                // SheetTable. Each show replaces the builder, so its rows reflect the workbook's
                // current sheets.
                _tableBuilder = new SheetManagerTableBuilder((System.Windows.Forms.TableLayoutPanel) taskPane.Controls.Find("SheetTable", true)[0], Workbook);
                _tableBuilder.ShowVisibilityPanel();
            }
        }
    }
}
