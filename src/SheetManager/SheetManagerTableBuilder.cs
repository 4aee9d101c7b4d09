using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using BellaTro.Ribbon.ExtensionMethods;
using Label = System.Windows.Forms.Label;
using CheckBox = System.Windows.Forms.CheckBox;
using Font = System.Drawing.Font;
using Point = System.Drawing.Point;

namespace BellaTro.Ribbon.SheetManager
{
    /// <summary>
    /// Fills a two-column table with one row per worksheet. Each row holds the sheet name and a
    /// panel of option controls for either visibility or protection.
    /// </summary>
    internal class SheetManagerTableBuilder
    {
        #region Variables

        private readonly List<WorksheetListItem> _listItems;
        private readonly TableLayoutPanel _tableLayoutPanel;
        private readonly Workbook _workbook;

        #endregion

        #region Constructors

        public SheetManagerTableBuilder(TableLayoutPanel tableLayoutPanel, Workbook workbook)
        {
            _tableLayoutPanel = tableLayoutPanel;
            _workbook = workbook;
            _listItems = new List<WorksheetListItem>();
            BuildModel();
        }

        #endregion

        #region Privates

        /// <summary>
        /// Rebuilds every item from the workbook's current Sheets collection, each with new
        /// controls, so added, removed or renamed sheets appear. Chart sheets get no row.
        /// </summary>
        private void BuildModel()
        {
            _listItems.Clear();
            foreach (Worksheet sheet in _workbook.Sheets.OfType<Worksheet>())
            {
                _listItems.Add(new WorksheetListItem(sheet, _workbook, _tableLayoutPanel));
            }
        }

        #endregion

        #region Publics

        public void ShowProtectionPanel()
        {
            // The model is rebuilt before clearing so the table is refilled from current sheets.
            // Each item then adds a label and a panel, filling two cells per sheet.
            BuildModel();
            _tableLayoutPanel.Controls.Clear();
            foreach (var listItem in _listItems)
            {
                listItem.ShowProtectionControls();
            }
        }

        public void ShowVisibilityPanel()
        {
            BuildModel();
            _tableLayoutPanel.Controls.Clear();
            foreach (var listItem in _listItems)
            {
                listItem.ShowVisibilityControls();
            }
        }

        #endregion

        #region Nested type: WorksheetListItem

        /// <summary>
        /// One worksheet's row. Radio buttons in the same panel are mutually exclusive in Windows
        /// Forms. Checking one unchecks the others and raises their CheckedChanged with Checked
        /// false, which the handlers ignore.
        /// </summary>
        private class WorksheetListItem
        {
            #region Variables

            private readonly RadioButton _hiddenRadioButton;
            private readonly CheckBox _passwordProtectedCheckBox;
            private readonly RadioButton _protectedRadioButton;
            private readonly Panel _protectionPanel;
            private readonly Worksheet _sheet;
            private readonly TableLayoutPanel _tableLayoutPanel;
            private readonly RadioButton _unprotectedRadioButton;
            private readonly RadioButton _veryHiddenRadioButton;
            private readonly Panel _visibilityPanel;
            private readonly RadioButton _visibleRadioButton;
            private readonly Workbook _workbook;
            private Label _label;

            #endregion

            #region Constructors

            public WorksheetListItem(Worksheet sheet, Workbook workbook, TableLayoutPanel tableLayoutPanel)
            {
                _sheet = sheet;
                _workbook = workbook;
                _tableLayoutPanel = tableLayoutPanel;
                // The three controls in each panel sit at x 0, 20 and 40, each 20 wide, filling
                // the 60-wide panel.
                _unprotectedRadioButton = new RadioButton
                {
                    Location = new Point(0, 0),
                    Width = 20,
                    Tag = sheet.Name
                };
                _protectedRadioButton = new RadioButton
                {
                    Location = new Point(20, 0),
                    Width = 20,
                    Tag = sheet.Name
                };
                // A check box, not a radio button, so it is outside the unprotected/protected
                // group and changes independently of it.
                _passwordProtectedCheckBox = new CheckBox
                {
                    Location = new Point(40, 0),
                    Width = 20,
                    Tag = sheet.Name
                };
                _visibleRadioButton = new RadioButton
                {
                    Location = new Point(0, 0),
                    Width = 20
                };
                _hiddenRadioButton = new RadioButton
                {
                    Location = new Point(20, 0),
                    Width = 20
                };
                _veryHiddenRadioButton = new RadioButton
                {
                    Location = new Point(40, 0),
                    Width = 20
                };
                _visibilityPanel = new Panel
                {
                    Width = 60,
                    Height = 20
                };
                _protectionPanel = new Panel
                {
                    Width = 60,
                    Height = 20
                };
                _protectionPanel.Controls.Add(_unprotectedRadioButton);
                _protectionPanel.Controls.Add(_protectedRadioButton);
                _protectionPanel.Controls.Add(_passwordProtectedCheckBox);
                _visibilityPanel.Controls.Add(_visibleRadioButton);
                _visibilityPanel.Controls.Add(_hiddenRadioButton);
                _visibilityPanel.Controls.Add(_veryHiddenRadioButton);
                _unprotectedRadioButton.CheckedChanged += UnprotectedRadioButton_CheckedChanged;
                _protectedRadioButton.CheckedChanged += ProtectedRadioButton_CheckedChanged;
                _passwordProtectedCheckBox.CheckedChanged += PasswordProtectedCheckBox_CheckedChanged;
                _visibleRadioButton.CheckedChanged += VisibleRadioButton_CheckedChanged;
                _hiddenRadioButton.CheckedChanged += HiddenRadioButton_CheckedChanged;
                _veryHiddenRadioButton.CheckedChanged += VeryHiddenRadioButton_CheckedChanged;
            }

            #endregion

            #region Publics

            public void ShowProtectionControls()
            {
                _tableLayoutPanel.Controls.Add(new Label
                {
                    Text = _sheet.Name
                });
                _tableLayoutPanel.Controls.Add(_protectionPanel);
                UpdateProtectionControlsState();
            }

            public void ShowVisibilityControls()
            {
                // A new label is made on every call. UpdateVisibilityControlsState reads it, so
                // this method must run before any visibility update.
                _label = new Label
                {
                    Text = _sheet.Name
                };
                _label.Click += Row_Click;
                _tableLayoutPanel.Controls.Add(_label);
                _tableLayoutPanel.Controls.Add(_visibilityPanel);
                // The row's own panel, not the shared table, so a click activates this sheet only.
                _visibilityPanel.Click += Row_Click;
                UpdateVisibilityControlsState();
            }

            #endregion

            #region Privates

            /// <summary>
            ///     This method is called when the hidden button is selected.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void HiddenRadioButton_CheckedChanged(object sender, EventArgs e)
            {
                var button = (RadioButton) sender;

                if (button.Checked)
                {
                    // Hide the GUI sheet. Excel refuses to hide the last visible sheet; the update
                    // below then shows it visible again.
                    try
                    {
                        _sheet.Visible = XlSheetVisibility.xlSheetHidden;
                    }
                    catch
                    {
                    }
                    UpdateVisibilityControlsState();
                }
            }

            private void PasswordProtectedCheckBox_CheckedChanged(object sender, EventArgs e)
            {
                var checkBox = (CheckBox) sender;

                if (checkBox.Checked)
                {
                    // Select the protect GUI sheet with password radio button.
                    // Remove protection so we can pass a password.
                    var protectAgain = _sheet.CaptureProtectionOptions();
                    _sheet.Unprotect("");

                    // Excel's built-in dialog waits for the user, so the state update below reads
                    // the protection the user chose there. A cancelled dialog leaves the sheet
                    // protected as it was.
                    var dialog = AddinModule.CurrentInstance.ExcelApp.Dialogs[XlBuiltInDialog.xlDialogProtectDocument];
                    if (!dialog.Show())
                    {
                        protectAgain();
                    }
                }
                else
                {
                    // Unprotect the GUI sheet.
                    try
                    {
                        // Any failure is swallowed, and the update below then shows whatever
                        // protection remains.
                        _sheet.Unprotect(Type.Missing);
                    }
                    catch
                    {
                    }
                }

                UpdateProtectionControlsState();
            }

            private void ProtectedRadioButton_CheckedChanged(object sender, EventArgs e)
            {
                var button = (RadioButton) sender;

                if (button.Checked)
                {
                    // With no arguments, protection is applied without a password.
                    _sheet.Protect();
                    UpdateProtectionControlsState();
                }
            }

            /// <summary>
            ///     This event routine is called when the label is selected
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void Row_Click(object sender, EventArgs e)
            {
                // Excel refuses to activate a hidden sheet.
                if (_sheet.Visible != XlSheetVisibility.xlSheetVisible) return;
                // Update the GUI sheet so it is the current and active selected sheet
                _sheet.Activate();
                // Reopening the visibility panel rebuilds every row, so the bold label follows the
                // newly activated sheet.
                AddinModule.CurrentInstance.SessionManager.GetOrCreateWorkbookState(_workbook).SheetManagerManager.SwitchToSheetVisibility();
            }

            private void UnprotectedRadioButton_CheckedChanged(object sender, EventArgs e)
            {
                var button = (RadioButton) sender;

                if (button.Checked)
                {
                    try
                    {
                        _sheet.Unprotect(Type.Missing);
                    }
                    catch
                    {
                    }

                    UpdateProtectionControlsState();
                }
            }

            /// <summary>
            ///     This updates the state of the radio button as well if the current
            ///     worksheet is being edited.
            /// </summary>
            private void UpdateProtectionControlsState()
            {
                // Return the states of the radio buttons. Checks/verifies if the select
                // GUI sheet is protected or not and updates the radio buttons
                if (_sheet.ProtectContents == false)
                {
                    // Setting Checked here raises the matching CheckedChanged handler only when
                    // the value changes. That handler writes the same state to the sheet again.
                    _unprotectedRadioButton.Checked = true;
                    _passwordProtectedCheckBox.Checked = false;
                    // The password option is only offered while the sheet is protected.
                    _passwordProtectedCheckBox.Enabled = false;
                }
                else
                {
                    _protectedRadioButton.Checked = true;
                    _passwordProtectedCheckBox.Enabled = true;

                    // If GUI sheet has a password on it then can't unprotect the GUI
                    // sheet without a password.
                    try
                    {
                        // Success means no password was needed, and protection is then reapplied
                        // allowing what it allowed before. Any exception leaves the password box
                        // checked.
                        var protectAgain = _sheet.CaptureProtectionOptions();
                        _sheet.Unprotect("");
                        protectAgain();
                    }
                    catch
                    {
                        // Checked without its handler, which would ask to protect the sheet anew.
                        _passwordProtectedCheckBox.CheckedChanged -= PasswordProtectedCheckBox_CheckedChanged;
                        _passwordProtectedCheckBox.Checked = true;
                        _passwordProtectedCheckBox.CheckedChanged += PasswordProtectedCheckBox_CheckedChanged;
                    }
                }
            }

            private void UpdateVisibilityControlsState()
            {
                // Set the currently active sheet label to bold.
                _label.Font = AddinModule.CurrentInstance.SessionManager.CurrentWorksheet == _sheet
                    ? new Font(_label.Font, FontStyle.Bold)
                    : new Font(_label.Font, FontStyle.Regular);

                // Each case checks one radio button, which fires its handler and writes the same
                // value back. The handler's nested update finds the button already checked, so it
                // goes no deeper.
                switch (_sheet.Visible)
                {
                    case XlSheetVisibility.xlSheetHidden:
                        _hiddenRadioButton.Checked = true;
                        break;

                    case XlSheetVisibility.xlSheetVeryHidden:
                        _veryHiddenRadioButton.Checked = true;
                        break;

                    case XlSheetVisibility.xlSheetVisible:
                        _visibleRadioButton.Checked = true;
                        break;

                    default:
                        // Any value outside the three Excel visibility states throws rather than
                        // leaving no button checked.
                        throw new ArgumentOutOfRangeException("Visible");
                }

                // The very hidden option shows only while the sheet is already very hidden. The
                // user can move a sheet out of that state from the pane but cannot choose it.
                _veryHiddenRadioButton.Visible = _veryHiddenRadioButton.Checked;
            }

            /// <summary>
            ///     This method is called when a radio button is selected.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void VeryHiddenRadioButton_CheckedChanged(object sender, EventArgs e)
            {
                var button = (RadioButton) sender;

                if (button.Checked)
                {
                    _sheet.Visible = XlSheetVisibility.xlSheetVeryHidden;
                    UpdateVisibilityControlsState();
                }
            }

            private void VisibleRadioButton_CheckedChanged(object sender, EventArgs e)
            {
                var button = (RadioButton) sender;

                if (button.Checked)
                {
                    _sheet.Visible = XlSheetVisibility.xlSheetVisible;
                    UpdateVisibilityControlsState();
                }
            }

            #endregion
        }

        #endregion
    }
}
