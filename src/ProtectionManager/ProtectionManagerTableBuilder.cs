/*
 * Fills a table layout panel with one row per worksheet of the current workbook, showing page Page
 * at WORKSHEETS_PER_PAGE sheets per page. The row items are built once, on the first Refresh.
 * Later refreshes only reassign sheets and visibility to those same items, so the panel's controls
 * are not added again. Each row shows the sheet name, a protection checkbox and a password
 * checkbox. Its handlers call ProtectionService and then read the sheet's state back into the
 * boxes, and they are detached while code sets the boxes so those changes do not re-enter them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NLog;
using BellaTro.Ribbon.Session;

namespace BellaTro.Ribbon.ProtectionManager
{
    class ProtectionManagerTableBuilder
    {
        /// <summary>
        /// Read once when the builder is constructed, so the builder keeps the session manager that
        /// existed at that moment.
        /// </summary>
        private readonly SessionManager _sessionManager = AddinModule.CurrentInstance.SessionManager;
        private ProtectionService _protectionService = new ProtectionService();
        public const int WORKSHEETS_PER_PAGE = 10;
        /// <summary>
        /// Zero-based page index. Refresh does not bound it, so a page past the last sheet hides
        /// every row.
        /// </summary>
        public int Page;

        /// <summary>
        /// Created lazily by the first Refresh and reused by every later call; it always holds
        /// WORKSHEETS_PER_PAGE items.
        /// </summary>
        private List<WorksheetListItem> _listItems;

        public ProtectionManagerTableBuilder()
        {
        }

        public void Refresh(TableLayoutPanel sheetTable)
        {
            // Generate listItems
            if (_listItems == null)
            {
                _listItems = new List<WorksheetListItem>();
                for (int i = 0; i < WORKSHEETS_PER_PAGE; i++)
                {
                    // Every row gets the workbook that is current at the first Refresh and adds
                    // its controls to this panel. A later call with a different panel leaves the
                    // rows in the first one.
                    _listItems.Add(new WorksheetListItem(_sessionManager.CurrentWorkbook, _protectionService, sheetTable));
                }
            }

            // Generate a list of sheets
            var sheets = new List<Microsoft.Office.Interop.Excel.Worksheet>();
            // The sheets are copied into a list so they can be addressed by index, in the order of
            // the Worksheets collection.
            foreach (Microsoft.Office.Interop.Excel.Worksheet sheet in _sessionManager.CurrentWorkbook.Worksheets)
            {
                sheets.Add(sheet);
            }
            
            // Reuse listItems for worksheets
            for (int i = 0; i < WORKSHEETS_PER_PAGE; i++)
            {
                // Example: with Page 1 and 14 sheets, rows 0 to 3 show sheets 10 to 13 and rows 4
                // to 9 are hidden.
                if ((Page * WORKSHEETS_PER_PAGE) + i < sheets.Count)
                {
                    _listItems[i].Sheet = sheets[(Page * WORKSHEETS_PER_PAGE) + i];
                    _listItems[i].IsVisible = true;
                }
                else
                {
                    // A hidden row keeps its previous Sheet, which Render does not read while the
                    // row is hidden.
                    _listItems[i].IsVisible = false;
                }
                _listItems[i].Render();
            }
        }

        /// <summary>
        /// One reusable row: a clickable sheet-name label plus a small panel holding the two
        /// checkboxes. It is bound to whatever Sheet is assigned before Render is called.
        /// </summary>
        class WorksheetListItem
        {
            public WorksheetListItem(
                Microsoft.Office.Interop.Excel.Workbook workbook,
                ProtectionService protectionService,
                TableLayoutPanel tableLayoutPanel) 
            {
                _workbook = workbook;
                _protectionService = protectionService;

                _sheetLabel = new Label { Text = "", Width = 210 };
                _sheetLabel.Cursor = Cursors.Hand;
                _sheetLabel.Click += _sheetLabel_Click;

                // Locations are relative to the 90 by 20 panel created next, so both boxes sit
                // side by side inside it.
                _protectionCheckBox = new CheckBox {Location = new System.Drawing.Point(15, 0), Width = 20};
                _passwordProtectionCheckBox = new CheckBox {Location = new System.Drawing.Point(70, 0), Width = 20};
                _protectionPanel = new Panel {Width = 90, Height = 20};
                _protectionPanel.Controls.Add(_protectionCheckBox);
                _protectionPanel.Controls.Add(_passwordProtectionCheckBox);

                tableLayoutPanel.Controls.Add(_sheetLabel);
                tableLayoutPanel.Controls.Add(_protectionPanel);
                // EnableEvents adds the handlers without checking, so each DisableEvents must be
                // matched by exactly one EnableEvents; otherwise a handler is attached twice and
                // runs twice per change.
                EnableEvents();
            }

            /// <summary>
            /// Checking protects the sheet and enables the password box. Unchecking unprotects the
            /// sheet and reloads all three box states from it. If the sheet already matches the
            /// request, the handler returns early, and the finally block still reattaches the
            /// handlers.
            /// </summary>
            private void ProtectionCheckBox_CheckedChanged(object sender, System.EventArgs e)
            {
                try
                {
                    DisableEvents();
                    if (((CheckBox)sender).Checked)
                    {
                        if (_protectionService.IsProtected(Sheet))
                        {
                            return;
                        }
                        _protectionService.Protect(Sheet);
                        _passwordProtectionCheckBox.Enabled = true;
                    }
                    else
                    {
                        if (!_protectionService.IsProtected(Sheet))
                        {
                            return;
                        }
                        _protectionService.Unprotect(Sheet);
                        // The boxes are read back from the sheet rather than assumed, so they show
                        // the real state even if Unprotect reported failure and changed nothing.
                        _protectionCheckBox.Checked = _protectionService.IsProtected(Sheet);
                        _passwordProtectionCheckBox.Enabled = _protectionService.IsProtected(Sheet);
                        _passwordProtectionCheckBox.Checked = _protectionService.IsPasswordProtected(Sheet);
                    }
                }
                finally
                {
                    EnableEvents();
                }
            }

            /// <summary>
            /// Checking asks for a password through ProtectionService. Unchecking unprotects the
            /// sheet, protects it again without a password and reloads the boxes from the sheet.
            /// </summary>
            private void PasswordProtectionCheckBox_CheckedChanged(object sender, System.EventArgs e)
            {
                try
                {
                    DisableEvents();
                    if (((CheckBox)sender).Checked)
                    {
                        if (_protectionService.IsPasswordProtected(Sheet))
                        {
                            return;
                        }
                        _protectionService.PasswordProtect(Sheet);
                        // Reloaded from the sheet, so a cancelled password dialog, which restores
                        // protection without a password, leaves the box unchecked.
                        _passwordProtectionCheckBox.Checked = _protectionService.IsPasswordProtected(Sheet);
                    }
                    else
                    {
                        if (!_protectionService.IsPasswordProtected(Sheet))
                        {
                            return;
                        }
                        _protectionService.Unprotect(Sheet);
                        _protectionService.Protect(Sheet);
                        _protectionCheckBox.Checked = _protectionService.IsProtected(Sheet);
                        _passwordProtectionCheckBox.Enabled = _protectionService.IsProtected(Sheet);
                        _passwordProtectionCheckBox.Checked = _protectionService.IsPasswordProtected(Sheet);
                    }
                }
                finally
                {
                    EnableEvents();
                }
            }

            private void DisableEvents()
            {
                _protectionCheckBox.CheckedChanged -= ProtectionCheckBox_CheckedChanged;
                _passwordProtectionCheckBox.CheckedChanged -= PasswordProtectionCheckBox_CheckedChanged;
            }
            private void EnableEvents()
            {
                _protectionCheckBox.CheckedChanged += ProtectionCheckBox_CheckedChanged;
                _passwordProtectionCheckBox.CheckedChanged += PasswordProtectionCheckBox_CheckedChanged;
            }

            /// <summary>
            /// A hidden row is only made invisible. A visible row reloads its label and boxes from
            /// Sheet with handlers detached, so setting Checked here does not protect or unprotect
            /// anything.
            /// </summary>
            public void Render()
            {
                _sheetLabel.Visible = IsVisible;
                _protectionPanel.Visible = IsVisible;

                if (IsVisible)
                {
                    try
                    {
                        DisableEvents();
                        _sheetLabel.Text = Sheet.Name;
                        _protectionCheckBox.Checked = _protectionService.IsProtected(Sheet);
                        _passwordProtectionCheckBox.Checked = _protectionService.IsPasswordProtected(Sheet);
                        // The password box can be used only while the sheet is protected, the same
                        // rule the handlers apply after each change.
                        _passwordProtectionCheckBox.Enabled = _protectionService.IsProtected(Sheet);
                        // Compared by name, so the bold row follows whichever sheet is current
                        // when Render runs. Each branch builds a new Font from the label's own
                        // font and changes only its style.
                        if (Sheet.Name == AddinModule.CurrentInstance.SessionManager.CurrentWorksheet.Name)
                        {
                            _sheetLabel.Font = new System.Drawing.Font(_sheetLabel.Font, System.Drawing.FontStyle.Bold);
                        }
                        else
                        {
                            _sheetLabel.Font = new System.Drawing.Font(_sheetLabel.Font, System.Drawing.FontStyle.Regular);
                        }
                    }
                    finally
                    {
                        EnableEvents();
                    }
                }
            }

            void _sheetLabel_Click(object sender, System.EventArgs e)
            {
                // Excel refuses to activate a hidden sheet.
                if (Sheet.Visible == Microsoft.Office.Interop.Excel.XlSheetVisibility.xlSheetVisible)
                {
                    Sheet.Activate();
                }
            }

            CheckBox _protectionCheckBox;
            CheckBox _passwordProtectionCheckBox;
            Panel _protectionPanel;
            /// <summary>
            /// Assigned by Refresh before Render; it stays null on a row until Refresh first gives
            /// it a sheet.
            /// </summary>
            public Microsoft.Office.Interop.Excel.Worksheet Sheet;
            Microsoft.Office.Interop.Excel.Workbook _workbook;
            ProtectionService _protectionService;
            Label _sheetLabel;
            /// <summary>
            /// Starts true, but Refresh sets it on every row before each Render.
            /// </summary>
            public bool IsVisible = true;
        }
    }
}
