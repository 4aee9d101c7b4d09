/*
 * Holds the workbook, worksheet and window that are current when an instance is built, and drives
 * the shared protection task pane. Activation refreshes the pane only if it is already shown.
 * Toggling hides a visible pane, or shows and then refreshes a hidden one. The pane is looked up
 * on the add-in instance at each access, so no reference to it is kept here.
 */
using System;
using Microsoft.Office.Interop.Excel;
using BellaTro.Ribbon.Session;
using Window = Microsoft.Office.Interop.Excel.Window;

namespace BellaTro.Ribbon.ProtectionManager
{
    class ProtectionManagerManager : SessionableBase, ISessionable, IDisposable
    {
        private ProtectionManagerTaskPane _taskPane { get { return AddinModule.CurrentInstance.ProtectionManagerTaskPane; } }
        public Worksheet Sheet { get; set; }        
        public Window Window { get; set; }
        public Workbook Workbook { get; set; }

        public bool UnlockedCellsHighlighterShouldEnable = false; 

        public ProtectionManagerManager(SessionManager sessionManager) 
            : base(sessionManager)
        {
            Workbook = SessionManager.CurrentWorkbook;
            Sheet = SessionManager.CurrentWorksheet;
            // The window comes from the current worksheet's application, so a current worksheet
            // must exist when the constructor runs.
            Window = SessionManager.CurrentWorksheet.Application.ActiveWindow;
        }

        public void Dispose()
        {
            Workbook = null;
            Sheet = null;
            Window = null;
        }

        public void Activate()
        {
            if (_taskPane.Visible)
            {
                _taskPane.RefreshView();
            }
        }

        public void Deactivate()
        {
        }

        public void Toggle()
        {
            if (_taskPane.Visible)
            {
                _taskPane.Hide();
            }
            else
            {
                _taskPane.Display();
                _taskPane.RefreshView();
            }
        }
    }
}
