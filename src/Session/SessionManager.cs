using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using NLog;

namespace BellaTro.Ribbon.Session
{
    /// <summary>
    /// Follows Excel's current workbook and worksheet and keeps the add-in's state per workbook and
    /// per worksheet. Switching deactivates the managers of the old workbook and sheet and activates
    /// those of the new ones.
    /// </summary>
    internal class SessionManager : IDisposable
    {
        private static readonly Logger MyLogger = LogManager.GetCurrentClassLogger();

        private readonly Dictionary<Workbook, WorkbookState> _workbookStates = new Dictionary<Workbook, WorkbookState>();
        private readonly Dictionary<Worksheet, WorksheetState> _worksheetStates = new Dictionary<Worksheet, WorksheetState>();

        /// <summary>Null before any workbook has been activated.</summary>
        public Workbook CurrentWorkbook { get; private set; }

        /// <summary>Null for a chart sheet or an empty session.</summary>
        public Worksheet CurrentWorksheet { get; private set; }

        public void Activate(Workbook workbook)
        {
            Switch(workbook, workbook?.ActiveSheet as Worksheet);
        }

        public void Activate(Worksheet worksheet)
        {
            Switch((Workbook)worksheet.Parent, worksheet);
        }

        public WorkbookState GetOrCreateWorkbookState(Workbook workbook)
        {
            if (!_workbookStates.TryGetValue(workbook, out var state))
            {
                _workbookStates[workbook] = state = new WorkbookState(this);
            }
            return state;
        }

        public WorksheetState GetOrCreateWorksheetState(Worksheet worksheet)
        {
            if (!_worksheetStates.TryGetValue(worksheet, out var state))
            {
                _worksheetStates[worksheet] = state = new WorksheetState(this);
            }
            return state;
        }

        /// <summary>Drops the state of a closing workbook and of its worksheets.</summary>
        public void DeleteWorkbookStateIfExists(Workbook workbook)
        {
            foreach (var sheet in _worksheetStates.Keys.Where(s => s.Parent == workbook).ToList())
            {
                _worksheetStates[sheet].Dispose();
                _worksheetStates.Remove(sheet);
            }
            if (_workbookStates.TryGetValue(workbook, out var state))
            {
                state.Dispose();
                _workbookStates.Remove(workbook);
            }
            if (CurrentWorkbook == workbook)
            {
                CurrentWorkbook = null;
                CurrentWorksheet = null;
            }
        }

        /// <summary>Drops all state; callers then activate Excel's active workbook again.</summary>
        public void Flush()
        {
            foreach (var state in _worksheetStates.Values) state.Dispose();
            foreach (var state in _workbookStates.Values) state.Dispose();
            _worksheetStates.Clear();
            _workbookStates.Clear();
            CurrentWorkbook = null;
            CurrentWorksheet = null;
        }

        /// <summary>
        /// Catches up with Excel's active workbook and sheet, in case an Excel event was missed or
        /// ignored (for example while the protection manager switched sheets).
        /// </summary>
        public void EnsureStableState()
        {
            var workbook = AddinModule.CurrentInstance.ExcelApp.ActiveWorkbook;
            Switch(workbook, workbook?.ActiveSheet as Worksheet);
        }

        public void Dispose()
        {
            Flush();
        }

        private void Switch(Workbook workbook, Worksheet worksheet)
        {
            if (workbook == CurrentWorkbook && worksheet == CurrentWorksheet) return;
            MyLogger.Trace($"Switch to {workbook?.Name} / {worksheet?.Name}");
            Notify(StateChange.Deactivate);
            CurrentWorkbook = workbook;
            CurrentWorksheet = worksheet;
            Notify(StateChange.Activate);
        }

        /// <summary>
        /// Tells the existing managers of the current workbook and sheet about the change. A sheet's
        /// first activation creates its managers, so the open panes show that sheet's own state.
        /// </summary>
        private void Notify(StateChange change)
        {
            if (change == StateChange.Activate && CurrentWorksheet != null)
            {
                var state = GetOrCreateWorksheetState(CurrentWorksheet);
                _ = state.Highlighter;
                _ = state.ProtectionManager;
            }
            var managers = new List<object>();
            if (CurrentWorkbook != null && _workbookStates.TryGetValue(CurrentWorkbook, out var workbookState))
                managers.AddRange(workbookState.Managers);
            if (CurrentWorksheet != null && _worksheetStates.TryGetValue(CurrentWorksheet, out var worksheetState))
                managers.AddRange(worksheetState.Managers);
            foreach (var manager in managers.OfType<ISessionable>())
            {
                if (change == StateChange.Activate) manager.Activate(); else manager.Deactivate();
            }
        }
    }
}
