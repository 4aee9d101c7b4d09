/*
 * An Excel task pane with two tabs, unlock cells and protect sheets, where the _tab string decides
 * which set of controls RefreshView shows and where the arrow graphic under the tab labels points.
 * The protect sheets tab pages through the workbook's worksheets with
 * ProtectionManagerTableBuilder, and the previous and next buttons move its Page. The unlock cells
 * tab locks or unlocks the selected range through ProtectionService and toggles a highlighter for
 * unlocked cells, recording the choice in the per-worksheet session state. Whenever code sets the
 * highlight checkbox itself, the CheckedChanged handler is detached first so that the change does
 * not re-run protection logic.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AddinExpress.XL;
using Range = Microsoft.Office.Interop.Excel.Range;
using BellaTro.Ribbon.Properties;

namespace BellaTro.Ribbon.ProtectionManager
{
    internal partial class ProtectionManagerTaskPane : ADXExcelTaskPane
    {
        /// <summary>
        /// Read on each access from the add-in module rather than cached.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Application ExcelApp => AddinModule.CurrentInstance.ExcelApp;
        /// <summary>
        /// Captured once when the pane is constructed, so the pane keeps using the same session
        /// manager for its lifetime.
        /// </summary>
        private readonly BellaTro.Ribbon.Session.SessionManager _sessionManager = AddinModule.CurrentInstance.SessionManager;
        /// <summary>
        /// True only while Display is calling Show, which is how the before-show handler tells a
        /// requested show from any other.
        /// </summary>
        private bool _showManually;
        private readonly ProtectionService _protectionService = new ProtectionService();
        /// <summary>
        /// Holds either "unlockCells" or "protectSheets"; any other value makes RefreshView do
        /// nothing.
        /// </summary>
        private string _tab = "unlockCells";

        /// <summary>
        /// Owns the current page number, which RefreshViewProtectSheets and the paging buttons read
        /// and change.
        /// </summary>
        private ProtectionManagerTableBuilder _tableBuilder = new ProtectionManagerTableBuilder();

        public ProtectionManagerTaskPane()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The flag is cleared right after Show returns, so a later show that does not come through
        /// here is hidden again by ProtectionManagerTaskPane_ADXBeforeTaskPaneShow.
        /// </summary>
        public void Display()
        {
            _showManually = true;
            Show();
            _showManually = false;
        }

        public void RefreshView()
        {
            // Do not re-animate when the worksheet gets protected or unprotected
            ExcelApp.ScreenUpdating = false;
            try
            {
                if (_tab == "protectSheets")
                {
                    RefreshViewProtectSheets();
                }
                else if (_tab == "unlockCells")
                {
                    RefreshViewUnlockCells();
                }
            }
            finally
            {
                // Restored in finally so an exception during the refresh cannot leave Excel with
                // screen updating switched off.
                ExcelApp.ScreenUpdating = true;
            }

        }

        /**
         * Changes the view such that the sheet protection view is shown.
         */
        private void RefreshViewProtectSheets()
        {
            // Searches child controls recursively by name; if nothing matches, indexing [0]
            // throws.
            var sheetTable = (TableLayoutPanel)panel.Controls.Find("SheetTable", true)[0];
            sheetTable.Visible = true;
            highlightUnlockedCells.Visible = false;
            unlockCellsButton.Visible = false;
            lockCellsButton.Visible = false;
            previousButton.Visible = true;
            nextButton.Visible = true;
            unlockExplanationLabel.Visible = false;
            protectedLabel.Visible = true;
            // Moves the arrow under the Protect Sheets label: with 225, lineLeft becomes 205 wide,
            // and lineRight starts at 258 and is 300 - 258 + 20 = 62 wide.
            AdjustArrowPosition(225);

            // If the number of worksheets is such that you're on a page that does not exist, move back to 0.
            if (_sessionManager.CurrentWorkbook.Worksheets.Count < (_tableBuilder.Page * ProtectionManagerTableBuilder.WORKSHEETS_PER_PAGE) + 1)
            {
                _tableBuilder.Page = 0;
            }
            // Runs after the possible page reset so that the button states match the page that the
            // table is about to show.
            RefreshPreviousAndNextButtons();
            _tableBuilder.Refresh(sheetTable);
        }

        /**
         * Changes the view such that the unlock cells view is shown.
         */
        private void RefreshViewUnlockCells()
        {
            var sheetTable = (TableLayoutPanel)panel.Controls.Find("SheetTable", true)[0];
            sheetTable.Visible = false;
            highlightUnlockedCells.Visible = true;
            unlockCellsButton.Visible = true;
            lockCellsButton.Visible = true;
            previousButton.Visible = false;
            nextButton.Visible = false;
            unlockExplanationLabel.Visible = true;
            protectedLabel.Visible = false;
            // With 80 this reproduces the designer layout: lineLeft is 60 wide, and lineRight
            // starts at 113 and is 207 wide.
            AdjustArrowPosition(80);
            try
            {
                // Detaching first stops the assignment below from running
                // highlightUnlockedCells_CheckedChanged, which would change the sheet's
                // protection.
                DisableEvents();
                // The box shows as checked if the highlighter is actually on or the session state
                // says it should be on.
                highlightUnlockedCells.Checked = _protectionService.IsUnlockedCellsHighlighterEnabled(_sessionManager.CurrentWorksheet)
                                                 || _sessionManager.GetOrCreateWorksheetState(_sessionManager.CurrentWorksheet).ProtectionManager
                                                     .UnlockedCellsHighlighterShouldEnable;
            }
            finally
            {
                EnableEvents();
            }
        }

        /// <summary>
        /// Keeps the three line images spanning 20 to 320 pixels, whatever position the arrow is
        /// given.
        /// </summary>
        private void AdjustArrowPosition(int newPosition)
        {
            var panelWidth = 300;
            var arrowPos = newPosition;
            var arrowWidth = 33;
            var arrowHeight = 78;
            var lineMarginLeft = 20;
            lineLeft.Width = arrowPos - lineMarginLeft;
            lineArrow.Location = new Point(arrowPos, arrowHeight);
            lineRight.Location = new Point(arrowPos + arrowWidth, arrowHeight);
            lineRight.Width = panelWidth - (arrowPos + arrowWidth) + lineMarginLeft;
        }

        /// <summary>
        /// Must be paired with one EnableEvents call, because each += in EnableEvents attaches
        /// another copy of the handler.
        /// </summary>
        private void DisableEvents()
        {
            highlightUnlockedCells.CheckedChanged -= highlightUnlockedCells_CheckedChanged;
        }

        private void EnableEvents()
        {
            highlightUnlockedCells.CheckedChanged += highlightUnlockedCells_CheckedChanged;
        }

        private void ProtectionManagerTaskPane_ADXBeforeTaskPaneShow(object sender,
            ADXBeforeTaskPaneShowEventArgs e)
        {
            if (!_showManually)
            {
                // Hides any show that did not come through Display.
                Hide();
            }
        }

        private void unlockCells_Click(object sender, EventArgs e)
        {
            // The active tab label is drawn bold and the other regular before the view is rebuilt.
            unlockCells.Font = new Font(unlockCells.Font, FontStyle.Bold);
            protectSheets.Font = new Font(protectSheets.Font, FontStyle.Regular);
            _tab = "unlockCells";
            RefreshView();
        }

        private void protectSheets_Click(object sender, EventArgs e)
        {
            unlockCells.Font = new Font(unlockCells.Font, FontStyle.Regular);
            protectSheets.Font = new Font(protectSheets.Font, FontStyle.Bold);
            _tab = "protectSheets";
            RefreshView();
        }

        private void highlightUnlockedCells_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // The handler detaches itself because it may reset Checked below, which would
                // otherwise call it again.
                DisableEvents();
                var sheetIsProtected = _protectionService.IsProtected(_sessionManager.CurrentWorksheet);
                var sheetHasPassword = _protectionService.IsPasswordProtected(_sessionManager.CurrentWorksheet);
                var worksheetState = _sessionManager.GetOrCreateWorksheetState(_sessionManager.CurrentWorksheet);
                var protectionManagerManager = worksheetState.ProtectionManager;

                var checkbox = (CheckBox) sender;
                if (checkbox.Checked)
                {
                    if (sheetHasPassword)
                    {
                        MessageBox.Show(
                            @"Unlocked cells cannot be highlighted when the sheet is password protected. Use the Protect Sheets tab to unprotect the sheet.");
                        // Reverts the box without re-entering this handler, because events are
                        // detached.
                        highlightUnlockedCells.Checked = false;
                    }
                    else if (sheetIsProtected)
                    {
                        // this should never happen, but just to be sure: being as permissive as possible
                        _protectionService.Unprotect(_sessionManager.CurrentWorksheet, null);
                        _protectionService.EnableUnlockedCellsHighlighter(_sessionManager.CurrentWorksheet);
                        protectionManagerManager.UnlockedCellsHighlighterShouldEnable = true;
                        _protectionService.Protect(_sessionManager.CurrentWorksheet);
                    }
                    else
                    {
                        _protectionService.EnableUnlockedCellsHighlighter(_sessionManager.CurrentWorksheet);
                        protectionManagerManager.UnlockedCellsHighlighterShouldEnable = true;
                    }
                }
                else
                {
                    if (sheetHasPassword)
                    {
                        // To be able to unprotect the sheet itself, the user will first
                        // have to unprotect the sheet through the Protect Sheets tab. The
                        // highlight stays, and so does the box.
                        highlightUnlockedCells.Checked = true;
                        return;
                    }
                    else if (sheetIsProtected)
                    {
                        // A protected sheet without a password is unprotected with a null
                        // password, changed, then protected again.
                        _protectionService.Unprotect(_sessionManager.CurrentWorksheet, null);
                        _protectionService.DisableUnlockedCellsHighlighter(_sessionManager.CurrentWorksheet);
                        protectionManagerManager.UnlockedCellsHighlighterShouldEnable = false;
                        _protectionService.Protect(_sessionManager.CurrentWorksheet);
                    }
                    else
                    {
                        _protectionService.DisableUnlockedCellsHighlighter(_sessionManager.CurrentWorksheet);
                        protectionManagerManager.UnlockedCellsHighlighterShouldEnable = false;
                    }
                }
            }
            finally
            {
                EnableEvents();
            }
        }

        private void unlockCellsButton_Click(object sender, EventArgs e)
        {
            // Locked state is changed only on an unprotected sheet.
            if (_protectionService.IsProtected(_sessionManager.CurrentWorksheet))
            {
                MessageBox.Show(@"Please unprotect the worksheet to start unlocking cells.");
            }
            else
            {
                var selection = AddinModule.CurrentInstance.ExcelApp.Selection;
                // Nothing happens when the selection is not a cell range, for example when a shape
                // is selected.
                if (selection is Range selected)
                {
                    _protectionService.Unlock(selected);
                    // Reapplies the highlighter so that the cells just unlocked are reflected.
                    RefreshUnlockedCellsHighlighter();
                }
            }
        }

        private void lockCellsButton_Click(object sender, EventArgs e)
        {
            if (_protectionService.IsProtected(_sessionManager.CurrentWorksheet))
            {
                MessageBox.Show(@"Please unprotect the worksheet to start locking cells.");
            }
            else
            {
                var selection = AddinModule.CurrentInstance.ExcelApp.Selection;
                if (selection is Range selected)
                {
                    _protectionService.Lock(selected);
                    RefreshUnlockedCellsHighlighter();
                }
            }
        }

        private void previousButton_Click(object sender, EventArgs e)
        {
            // No bounds check here; RefreshPreviousAndNextButtons disables the buttons that would
            // leave the valid range.
            _tableBuilder.Page = (_tableBuilder.Page - 1);
            RefreshView();
        }

        private void nextButton_Click(object sender, EventArgs e)
        {
            _tableBuilder.Page = (_tableBuilder.Page + 1);
            RefreshView();
        }

        private void RefreshPreviousAndNextButtons()
        {
            var countOfWorksheets = _sessionManager.CurrentWorkbook.Worksheets.Count;
            // Next is allowed while Page is below the last page index: with 10 sheets per page and
            // 25 sheets, floor(24 / 10) = 2, so pages 0 and 1 enable Next and page 2 (sheets 21 to
            // 25) does not.
            var nextButtonCondition = _tableBuilder.Page < Math.Floor((double) (countOfWorksheets - 1) / ProtectionManagerTableBuilder.WORKSHEETS_PER_PAGE) && countOfWorksheets > ProtectionManagerTableBuilder.WORKSHEETS_PER_PAGE;
            var previousButtonCondition = _tableBuilder.Page > 0;
            // With a single page both buttons are hidden; otherwise they are shown and
            // individually enabled or disabled.
            if (!nextButtonCondition && !previousButtonCondition)
            {
                nextButton.Visible = false;
                previousButton.Visible = false;
            }
            else
            {
                nextButton.Visible = true;
                nextButton.Enabled = nextButtonCondition;
                previousButton.Enabled = previousButtonCondition;
            }
        }

        /// <summary>
        /// Reapplies the highlighter only when it is on or the state asks for it, by switching it
        /// off and on again.
        /// </summary>
        private void RefreshUnlockedCellsHighlighter()
        {
            var worksheetState = _sessionManager.GetOrCreateWorksheetState(_sessionManager.CurrentWorksheet);
            var protectionManagerManager = worksheetState.ProtectionManager;
            if (_protectionService.IsUnlockedCellsHighlighterEnabled(_sessionManager.CurrentWorksheet) ||
                protectionManagerManager.UnlockedCellsHighlighterShouldEnable)
            {
                _protectionService.DisableUnlockedCellsHighlighter(_sessionManager.CurrentWorksheet);
                _protectionService.EnableUnlockedCellsHighlighter(_sessionManager.CurrentWorksheet);
            }
        }
        private void unlockCells_MouseEnter(object sender, EventArgs e)
        {
            unlockCells.ForeColor = Color.Green;
        }

        private void unlockCells_MouseLeave(object sender, EventArgs e)
        {
            unlockCells.ForeColor = Color.Black;
        }

        private void protectSheets_MouseEnter(object sender, EventArgs e)
        {
            protectSheets.ForeColor = Color.Green;
        }

        private void protectSheets_MouseLeave(object sender, EventArgs e)
        {
            protectSheets.ForeColor = Color.Black;
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            Hide();
        }

        private void ProtectionManagerTaskPane_ADXAfterTaskPaneHide(object sender, ADXAfterTaskPaneHideEventArgs e)
        {
            // Unchecking fires highlightUnlockedCells_CheckedChanged, which turns the highlighter
            // off and clears the session flag, except on a password-protected sheet, where the
            // handler checks the box again.
            if (highlightUnlockedCells.Checked)
            {
                highlightUnlockedCells.Checked = false;
            }
        }
    }
}
