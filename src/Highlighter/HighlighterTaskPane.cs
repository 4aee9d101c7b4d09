/*
 * Keeps the pane's controls and the current worksheet's HighlighterManager in step in both
 * directions. RefreshView and SetState load a HighlighterState, and ShowState copies it into the
 * controls with _updating set, so those changes are not sent back. A change made by the user
 * reaches Option_Changed, which builds a whole new state from all the controls and passes it to
 * the highlighter's Refresh. The pane only stays shown when it is opened through Display.
 */
using System;
using System.Windows.Forms;
using AddinExpress.XL;

namespace BellaTro.Ribbon.Highlighter
{
    /// <summary>
    /// Excel task pane where the user switches the highlighter of the current worksheet on and off
    /// and picks its categories. Every change goes to that worksheet's HighlighterManager.
    /// </summary>
    internal class HighlighterTaskPane : ADXExcelTaskPane
    {
        #region Variables

        /// <summary>The selections FunctionTypeCalculator knows, in the order they are offered.</summary>
        private static readonly string[] FunctionTypeSelections =
        {
            "Sum, subtotal, +, -",
            "Average, min, max",
            "Count, counta",
            "Lookup, vlookup, hlookup",
            "If, sumif, countif"
        };

        /// <summary>
        /// Set only while Display's Show call runs; the before-show handler hides the pane in any
        /// other show.
        /// </summary>
        private bool _showManually;
        /// <summary>
        /// True while ShowState writes the controls, whose change events would otherwise push each
        /// half-written state to the highlighter.
        /// </summary>
        private bool _updating;
        private HighlighterState _state = new HighlighterState();
        private CheckBox IsEnabledCheckBox;
        private CheckBox FormulasCheckBox;
        private CheckBox FunctionTypeCheckBox;
        private ComboBox FunctionTypeComboBox;
        private CheckBox FormulaScopeCheckBox;
        private CheckBox DataTypeCheckBox;
        private CheckBox ConsistentFormulasCheckBox;
        private Button CloseButton;
        private FlowLayoutPanel panel;
        /// <summary>
        /// Read when the pane is constructed, so AddinModule.CurrentInstance must already exist
        /// then.
        /// </summary>
        private readonly Session.SessionManager _sessionManager = AddinModule.CurrentInstance.SessionManager;

        #endregion

        #region Constructors

        public HighlighterTaskPane()
        {
            InitializeComponent();
        }

        #endregion

        #region Publics

        public void Display()
        {
            _showManually = true;
            Show();
            _showManually = false;
        }

        /// <summary>Shows the highlighter state of the current worksheet.</summary>
        public void RefreshView()
        {
            var sheet = _sessionManager.CurrentWorksheet;
            if (sheet != null)
            {
                // When the sheet's highlighter has no form state yet, the pane keeps showing the
                // state it had before.
                _state = _sessionManager.GetOrCreateWorksheetState(sheet).Highlighter.FormState ?? _state;
            }
            ShowState();
        }

        internal void SetState(HighlighterState formState)
        {
            _state = formState;
            ShowState();
        }

        #endregion

        #region Events

        private void HighlighterTaskPane_ADXBeforeTaskPaneShow(object sender, ADXBeforeTaskPaneShowEventArgs e)
        {
            if (!_showManually) Hide();
        }

        /// <summary>Sends the state the controls now show to the current worksheet's highlighter.</summary>
        private void Option_Changed(object sender, EventArgs e)
        {
            if (_updating) return;
            var sheet = _sessionManager.CurrentWorksheet;
            // With no current worksheet, as when a chart sheet is active, the change is not stored
            // and the controls keep what the user set.
            if (sheet == null) return;

            // The list only takes input while Function type is checked.
            FunctionTypeComboBox.Enabled = FunctionTypeCheckBox.Checked;
            var newState = new HighlighterState
            {
                IsEnabled = IsEnabledCheckBox.Checked,
                Formulas = FormulasCheckBox.Checked,
                FunctionType = FunctionTypeCheckBox.Checked,
                FunctionTypeSelection = (string)FunctionTypeComboBox.SelectedItem ?? "",
                FormulaScope = FormulaScopeCheckBox.Checked,
                DataType = DataTypeCheckBox.Checked,
                ConsistentFormulas = ConsistentFormulasCheckBox.Checked
            };
            _sessionManager.GetOrCreateWorksheetState(sheet).Highlighter.Refresh(newState);
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            Hide();
        }

        #endregion

        private void ShowState()
        {
            _updating = true;
            IsEnabledCheckBox.Checked = _state.IsEnabled;
            FormulasCheckBox.Checked = _state.Formulas;
            FunctionTypeCheckBox.Checked = _state.FunctionType;
            // A selection not in the list maps to the first entry: an empty FunctionTypeSelection
            // gives IndexOf -1, and Math.Max turns that into 0, which is "Sum, subtotal, +, -".
            FunctionTypeComboBox.SelectedIndex = Math.Max(0, Array.IndexOf(FunctionTypeSelections, _state.FunctionTypeSelection));
            FunctionTypeComboBox.Enabled = _state.FunctionType;
            FormulaScopeCheckBox.Checked = _state.FormulaScope;
            DataTypeCheckBox.Checked = _state.DataType;
            ConsistentFormulasCheckBox.Checked = _state.ConsistentFormulas;
            _updating = false;
        }

        #region Windows Form Designer generated code

        private CheckBox NewCheckBox(string name, string text)
        {
            var checkBox = new CheckBox { Name = name, Text = text, AutoSize = true, Margin = new Padding(8, 6, 8, 0) };
            // Every check box reports to Option_Changed, so each toggle sends the full state.
            checkBox.CheckedChanged += Option_Changed;
            return checkBox;
        }

        private void InitializeComponent()
        {
            IsEnabledCheckBox = NewCheckBox("IsEnabledCheckBox", "Highlighter on");
            IsEnabledCheckBox.Font = new System.Drawing.Font(IsEnabledCheckBox.Font, System.Drawing.FontStyle.Bold);
            FormulasCheckBox = NewCheckBox("FormulasCheckBox", "Formulas");
            FunctionTypeCheckBox = NewCheckBox("FunctionTypeCheckBox", "Function type");
            FunctionTypeComboBox = new ComboBox { Name = "FunctionTypeComboBox", DropDownStyle = ComboBoxStyle.DropDownList, Width = 200, Margin = new Padding(24, 2, 8, 0) };
            FunctionTypeComboBox.Items.AddRange(FunctionTypeSelections);
            FunctionTypeComboBox.SelectedIndexChanged += Option_Changed;
            FormulaScopeCheckBox = NewCheckBox("FormulaScopeCheckBox", "Formula scope");
            DataTypeCheckBox = NewCheckBox("DataTypeCheckBox", "Data type");
            ConsistentFormulasCheckBox = NewCheckBox("ConsistentFormulasCheckBox", "Consistent formulas");
            CloseButton = new Button { Name = "CloseButton", Text = "×", Size = new System.Drawing.Size(30, 30), Anchor = AnchorStyles.Top | AnchorStyles.Right, FlatStyle = FlatStyle.Flat };
            CloseButton.FlatAppearance.BorderSize = 0;
            CloseButton.Click += CloseButton_Click;
            panel = new FlowLayoutPanel { Name = "panel", Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = true };
            SuspendLayout();
            panel.Controls.AddRange(new Control[]
            {
                IsEnabledCheckBox, FormulasCheckBox, FunctionTypeCheckBox, FunctionTypeComboBox,
                FormulaScopeCheckBox, DataTypeCheckBox, ConsistentFormulasCheckBox
            });
            CloseButton.Location = new System.Drawing.Point(560, 0);
            Controls.Add(CloseButton);
            Controls.Add(panel);
            ADXBeforeTaskPaneShow += HighlighterTaskPane_ADXBeforeTaskPaneShow;
            AutoScaleMode = AutoScaleMode.Inherit;
            BackColor = System.Drawing.SystemColors.Control;
            ClientSize = new System.Drawing.Size(600, 220);
            Name = "HighlighterTaskPane";
            Text = "Highlighter";
            ResumeLayout(false);
        }

        #endregion
    }
}
