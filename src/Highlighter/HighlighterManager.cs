/*
 * Keeps one sheet's highlighter conditional formats in step with the task pane settings. Refresh
 * starts Calculate on a thread-pool task, and FinishOrRecalculate runs when that task ends to
 * clear the busy state and handle any pending requests. Coordination is shared through flags on
 * AddinModule.CurrentInstance: HighlighterIsCalculating, HighlighterShouldCancel,
 * HighlighterShouldRefresh, and the save and close requests. Calls that touch Excel or the pane go
 * through the Dispatcher, while the calculation itself runs off that thread.
 */
using Microsoft.Office.Interop.Excel;
using NLog;
using BellaTro.Ribbon.Session;
using System;
using System.Threading.Tasks;

namespace BellaTro.Ribbon.Highlighter
{
    internal class HighlighterManager : SessionableBase, ISessionable, IDisposable
    {
        /// <summary>
        /// Pane settings for this sheet; Refresh can replace the whole object, while Deactivate and
        /// the save path change only IsEnabled.
        /// </summary>
        public HighlighterState FormState = new HighlighterState();

        private static readonly Logger MyLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Workbook, sheet and window are captured once here, so this manager stays bound to them
        /// even after another sheet becomes current.
        /// </summary>
        public HighlighterManager(SessionManager sessionManager) : base(sessionManager)
        {
            Workbook = SessionManager.CurrentWorkbook;
            Sheet = SessionManager.CurrentWorksheet;
            Window = AddinModule.CurrentInstance.ExcelApp.ActiveWindow;

            ConditionalFormats = new ConditionalFormats(this);
        }

        public ConditionalFormats ConditionalFormats { get; set; }
        public Worksheet Sheet { get; set; }
        public Window Window { get; set; }
        public Workbook Workbook { get; set; }

        /// <summary>
        /// Only drops references; Refresh, Activate and Deactivate read these members, so none of
        /// them may run after this.
        /// </summary>
        public void Dispose()
        {
            Workbook = null;
            Sheet = null;
            Window = null;
            ConditionalFormats = null;
            FormState = null;
        }

        /// <summary>
        /// Applies only while the pane is shown or a run is in progress: the pane is loaded with
        /// this sheet's state, and Refresh runs inside the dispatcher call.
        /// </summary>
        public void Activate()
        {
            AddinModule.CurrentInstance.Dispatcher.Invoke(() =>
            {
                if (AddinModule.CurrentInstance.HighlighterTaskPane.Visible ||
                    AddinModule.CurrentInstance.HighlighterIsCalculating)
                {
                    AddinModule.CurrentInstance.HighlighterTaskPane.SetState(FormState);
                    AddinModule.CurrentInstance.HighlighterTaskPane.RefreshView();
                    Refresh();
                }
            });
        }

        /// <summary>
        /// When leaving the sheet, a running calculation is disabled and asked to cancel, so
        /// FinishOrRecalculate removes its formats. With no run in progress, the formats are
        /// deleted directly.
        /// </summary>
        public void Deactivate()
        {
            if (AddinModule.CurrentInstance.HighlighterTaskPane.Visible ||
                AddinModule.CurrentInstance.HighlighterIsCalculating)
            {
                if (AddinModule.CurrentInstance.HighlighterIsCalculating)
                {
                    FormState.IsEnabled = false;
                    AddinModule.CurrentInstance.HighlighterShouldCancel = true;
                }
                else
                {
                    AddinModule.CurrentInstance.Dispatcher.Invoke(() =>
                    {
                        // Check whether you can change conditional formats, to prevent the add in from crashing when using pivot tables.
                        if (ConditionalFormats.CanBeChanged())
                        {
                            ConditionalFormats.DeleteAll();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Passing null keeps the current FormState and recomputes with it.
        /// </summary>
        public void Refresh(HighlighterState newFormState = null)
        {
            // If the formats are locked, the pane shows the current state (a default one if it is
            // null), and newFormState is dropped without being stored.
            if (!ConditionalFormats.CanBeChanged())
            {
                AddinModule.CurrentInstance.HighlighterTaskPane.SetState(FormState ?? new HighlighterState());
                return;
            }

            if (newFormState != null)
            {
                FormState = newFormState;
            }

            // A cancel is already pending, so another run is only requested; FinishOrRecalculate
            // will start it.
            if (AddinModule.CurrentInstance.HighlighterShouldCancel)
            {
                AddinModule.CurrentInstance.HighlighterShouldRefresh = true;
            }
            else if (AddinModule.CurrentInstance.HighlighterIsCalculating)
            {
                // A run is active: it is cancelled and a rerun is queued, so the newest state
                // wins.
                AddinModule.CurrentInstance.Dispatcher.Invoke(() =>
                    Workbook.Application.StatusBar = "Cancelling highlighter...");

                AddinModule.CurrentInstance.HighlighterShouldCancel = true;
                AddinModule.CurrentInstance.HighlighterShouldRefresh = true;
            }
            else
            {
                AddinModule.CurrentInstance.Dispatcher.Invoke(() =>
                    Workbook.Application.StatusBar = "Calculating highlighter...");

                // This is set before the task starts, so a Refresh that arrives at once takes the
                // cancel branch instead of starting a second run.
                AddinModule.CurrentInstance.HighlighterIsCalculating = true;

                // ContinueWith with no options runs whether Calculate finished or threw, so
                // HighlighterIsCalculating is cleared either way; an error is logged.
                Task.Run(() => Calculate())
                    .ContinueWith((task) =>
                    {
                        if (task.IsFaulted) MyLogger.Error(task.Exception, "HighlighterManager.Calculate " + task.Exception?.InnerException?.Message);
                        FinishOrRecalculate();
                    });
            }
        }

        public void Toggle()
        {
            HighlighterTaskPane highlighterTaskPane = AddinModule.CurrentInstance.HighlighterTaskPane;

            if (highlighterTaskPane.Visible)
            {
                highlighterTaskPane.Hide();
            }
            else
            {
                highlighterTaskPane.Display();
                highlighterTaskPane.RefreshView();
            }
        }

        /// <summary>
        /// Disposes the previous shared calculator and replaces it. Old formats are deleted first,
        /// so a disabled state leaves the sheet with none. The calculation runs on this background
        /// thread, but the formats are added through the dispatcher.
        /// </summary>
        private void Calculate()
        {
            AddinModule.CurrentInstance.Calculator?.Dispose();
            AddinModule.CurrentInstance.Calculator = new HighlighterCalculator(this);

            AddinModule.CurrentInstance.Dispatcher.Invoke(ConditionalFormats.DeleteAll);

            if (FormState.IsEnabled)
            {
                AddinModule.CurrentInstance.Calculator.Calculate();

                AddinModule.CurrentInstance.Dispatcher.Invoke(
                    AddinModule.CurrentInstance.Calculator.AddConditionalFormats);
            }
        }

        /// <summary>
        /// The busy flag is cleared first so that the Refresh below starts a new run. If it were
        /// still set, that Refresh would only cancel again.
        /// </summary>
        private void FinishOrRecalculate()
        {
            AddinModule.CurrentInstance.HighlighterIsCalculating = false;

            AddinModule.CurrentInstance.Dispatcher.Invoke(() => Workbook.Application.StatusBar = "Ready");

            // Removes any formats the cancelled run managed to add before it stopped.
            if (AddinModule.CurrentInstance.HighlighterShouldCancel)
            {
                AddinModule.CurrentInstance.Dispatcher.Invoke(ConditionalFormats.DeleteAll);
                AddinModule.CurrentInstance.HighlighterShouldCancel = false;
            }

            // A queued refresh comes before save and close. Those wait until a run ends with no
            // refresh pending.
            if (AddinModule.CurrentInstance.HighlighterShouldRefresh)
            {
                AddinModule.CurrentInstance.HighlighterShouldRefresh = false;
                Refresh();
            }
            else
            {

                if (AddinModule.CurrentInstance.HighlighterShouldSaveWorkbook)
                {
                    AddinModule.CurrentInstance.Dispatcher.Invoke(SaveWorkbookAndReenableHighlighter);
                }

                // A close request is only acted on once the final run has finished.
                if (!AddinModule.CurrentInstance.HighlighterShouldCloseWorkbook)
                {
                    return;
                }
                AddinModule.CurrentInstance.HighlighterShouldCloseWorkbook = false;
                AddinModule.CurrentInstance.Dispatcher.Invoke(() =>
                {
                    AddinModule.CurrentInstance.HighlighterTaskPane.SetState(FormState);
                    AddinModule.CurrentInstance.HighlighterTaskPane.RefreshView();
                    // The close that WorkbookBeforeClose held back until the highlighter was off.
                    Workbook.Close();
                });
            }
        }

        /// <summary>
        /// Acts on the current sheet's manager, which may not be this one. Turning IsEnabled back
        /// on and calling Refresh starts a fresh run with the highlighter shown again after the
        /// save.
        /// </summary>
        private void SaveWorkbookAndReenableHighlighter()
        {
            MyLogger.Trace("SaveWorkbookAndReenableHighlighter " + SessionManager.CurrentWorkbook?.Name);
            WorksheetState worksheetState = SessionManager.GetOrCreateWorksheetState(SessionManager.CurrentWorksheet);
            HighlighterManager highlighter = worksheetState.Highlighter;

            SessionManager.CurrentWorkbook.Save();
            // The save flag is cleared before Refresh, so the run started there does not save
            // again.
            AddinModule.CurrentInstance.HighlighterShouldSaveWorkbook = false;
            highlighter.FormState.IsEnabled = true;
            highlighter.Refresh();
        }
    }
}
