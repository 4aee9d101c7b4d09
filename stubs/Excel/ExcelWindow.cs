// Stand-in for Excel's main window: the ribbon area that Add-in Express fills, the active sheet
// in a grid, sheet tabs, File / Sheet / Window menus, the status bar and the task pane docks.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public class ExcelWindow : Form
    {
        private readonly Application _application;
        private readonly DataGridView _grid = new DataGridView { Name = "grid" };
        private readonly Panel _body = new Panel { Dock = DockStyle.Fill };
        private readonly ToolStrip _tabs = new ToolStrip { Dock = DockStyle.Bottom, GripStyle = ToolStripGripStyle.Hidden };
        private readonly ToolStripStatusLabel _status = new ToolStripStatusLabel("Ready");
        private readonly ToolStripMenuItem _windowMenu = new ToolStripMenuItem("&Window");
        private Worksheet _shown;
        private bool _refreshPending, _selecting;

        internal ExcelWindow(Application application)
        {
            _application = application;
            Text = "Excel";
            Size = new Size(1360, 1000);

            _grid.Dock = DockStyle.Fill;
            _grid.VirtualMode = true;
            _grid.ReadOnly = true;
            _grid.AllowUserToAddRows = false;
            _grid.AllowUserToResizeRows = false;
            _grid.RowHeadersWidth = 60;
            _grid.CellValueNeeded += (s, e) => e.Value = CellText(e.RowIndex + 1, e.ColumnIndex + 1);
            _grid.SelectionChanged += (s, e) => OnGridSelection();
            _body.Controls.Add(_grid);

            var menu = new MenuStrip();
            var file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add("&Open...", null, (s, e) => Command(OpenFile));
            file.DropDownItems.Add("&Save", null, (s, e) => Command(() => _application.ActiveWorkbook?.Save()));
            file.DropDownItems.Add("&Close Workbook", null, (s, e) => Command(() => _application.ActiveWorkbook?.Close()));
            file.DropDownItems.Add("E&xit", null, (s, e) => Command(Close));
            var sheet = new ToolStripMenuItem("&Sheet");
            sheet.DropDownItems.Add("&New Sheet", null, (s, e) => Command(() => _application.ActiveWorkbook?.Worksheets.Add()));
            _windowMenu.DropDownOpening += (s, e) =>
            {
                _windowMenu.DropDownItems.Clear();
                foreach (Workbook wb in _application.Workbooks)
                {
                    var item = (ToolStripMenuItem)_windowMenu.DropDownItems.Add(wb.Name, null, (o, a) => Command(wb.Activate));
                    item.Checked = wb == _application.ActiveWorkbook;
                }
            };
            menu.Items.AddRange(new ToolStripItem[] { file, sheet, _windowMenu });

            var statusStrip = new StatusStrip();
            statusStrip.Items.Add(_status);

            Controls.Add(_body);
            Controls.Add(RibbonArea);
            Controls.Add(menu);
            Controls.Add(_tabs);
            Controls.Add(statusStrip);
            MainMenuStrip = menu;
            FormClosing += (s, e) => e.Cancel = _application.Workbooks.Cast<Workbook>().Any(wb => !wb.Close());
            CreateHandle();
        }

        /// <summary>A key combination pressed anywhere in the window; a handler returns true when it used it.</summary>
        public event Func<Keys, bool> ShortcutKey;

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData) =>
            ShortcutKey?.Invoke(keyData) == true || base.ProcessCmdKey(ref msg, keyData);

        /// <summary>Where Add-in Express puts the ribbon tabs.</summary>
        public Panel RibbonArea { get; } = new Panel { Dock = DockStyle.Top, Height = 150 };

        /// <summary>Docks a task pane (a Form) at the right or the bottom of the grid, hidden.</summary>
        public void DockPane(Form pane, DockStyle side)
        {
            pane.TopLevel = false;
            pane.FormBorderStyle = FormBorderStyle.None;
            pane.WindowState = FormWindowState.Normal;
            pane.Visible = false;
            pane.Dock = side;
            pane.AutoScroll = true;
            if (side == DockStyle.Right) pane.Width = 460;
            StackTableRows(pane);
            _body.Controls.Add(pane);
            _grid.BringToFront();
        }

        /// <summary>
        /// Windows lays out a table's rows that have no RowStyle as AutoSize rows, one under the other.
        /// Mono gives the table's spare height to its last row that has a style (the first row of a table
        /// designed with one style), pushing the rows below it down. A pane's tables get the default style
        /// for each row added to them, so Mono stacks the rows as Windows does.
        /// </summary>
        private static void StackTableRows(Control control)
        {
            if (control is TableLayoutPanel table)
            {
                table.ControlAdded += (s, e) =>
                {
                    while (table.RowStyles.Count * Math.Max(1, table.ColumnCount) < table.Controls.Count) table.RowStyles.Add(new RowStyle());
                };
            }
            foreach (Control child in control.Controls) StackTableRows(child);
        }

        /// <summary>Runs one of Excel's own commands; its error is Excel's message, not the add-in's.</summary>
        private void Command(Action command)
        {
            try
            {
                command();
            }
            catch (Exception e)
            {
                MessageBox.Show(this, e.Message, "Microsoft Excel", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>Runs the action on the window's thread.</summary>
        public void OnUi(Action action)
        {
            if (InvokeRequired) BeginInvoke(action); else action();
        }

        internal void ShowStatus(string text) => OnUi(() => _status.Text = text);

        /// <summary>Asks for a password; null when the user cancels.</summary>
        internal string AskPassword(string title, string prompt)
        {
            using (var form = new Form { Text = title, FormBorderStyle = FormBorderStyle.FixedDialog, ClientSize = new Size(300, 100), StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false })
            {
                var box = new TextBox { Name = "password", UseSystemPasswordChar = true, Location = new Point(10, 35), Width = 280 };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(130, 68) };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(215, 68) };
                form.Controls.AddRange(new Control[] { new Label { Text = prompt, Location = new Point(10, 10), AutoSize = true }, box, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                return form.ShowDialog(this) == DialogResult.OK ? box.Text : null;
            }
        }

        /// <summary>The rows and columns the grid shows of the sheet.</summary>
        internal Range VisibleRange(Worksheet sheet)
        {
            int firstRow = Math.Max(0, _grid.FirstDisplayedScrollingRowIndex) + 1;
            int firstColumn = Math.Max(0, _grid.FirstDisplayedScrollingColumnIndex) + 1;
            int rows = Math.Max(_grid.DisplayedRowCount(true), _grid.Height / _grid.RowTemplate.Height);
            int columns = Math.Max(_grid.DisplayedColumnCount(true), _grid.Width / 100);
            return new Range(sheet, new List<Area> { new Area(firstRow, firstColumn, firstRow + Math.Max(rows, 1) - 1, firstColumn + Math.Max(columns, 1) - 1) });
        }

        /// <summary>Shows Application.Selection: the grid is redrawn, and every redraw selects it.</summary>
        internal void ShowSelection() => OnUi(RefreshNow);

        /// <summary>The range's first cell becomes the current cell (which selects it alone), then the range is selected.</summary>
        private void Select(Range range)
        {
            try
            {
                if (range.Row <= _grid.RowCount && range.Column <= _grid.ColumnCount && _grid.Rows[range.Row - 1].Visible && _grid.Columns[range.Column - 1].Visible)
                    _grid.CurrentCell = _grid[range.Column - 1, range.Row - 1];
            }
            catch (ArgumentOutOfRangeException)
            {
                // Mono's grid can refuse a current cell just after its rows were rebuilt; the
                // selection itself is already Application.Selection.
            }
            _grid.ClearSelection();
            foreach (var a in range.Areas)
                for (int r = a.R1; r <= Math.Min(a.R2, _grid.RowCount); r++)
                    for (int c = a.C1; c <= Math.Min(a.C2, _grid.ColumnCount); c++)
                        _grid[c - 1, r - 1].Selected = true;
        }

        /// <summary>Redraws the active sheet, the tabs and the title soon after a change.</summary>
        internal void RefreshView()
        {
            if (_refreshPending) return;
            _refreshPending = true;
            BeginInvoke((Action)RefreshNow);
        }

        private void RefreshNow()
        {
            _refreshPending = false;
            var workbook = _application.ActiveWorkbook;
            var sheet = workbook?.ActiveSheet as Worksheet;
            Text = workbook == null ? "Excel" : workbook.Name + " - Excel";
            _tabs.Items.Clear();
            if (workbook != null)
            {
                foreach (Worksheet ws in workbook.Worksheets)
                {
                    if (ws.Visible != XlSheetVisibility.xlSheetVisible) continue;
                    var tab = new ToolStripButton(ws.Name) { Checked = ws == sheet };
                    tab.Click += (s, e) => Command(ws.Activate);
                    _tabs.Items.Add(tab);
                }
                _tabs.Items.Add(new ToolStripButton("+", null, (s, e) => Command(() => workbook.Worksheets.Add())) { ToolTipText = "New Sheet" });
            }
            _selecting = true;
            _shown = sheet;
            var used = sheet?.UsedRange.Areas[0];
            _grid.CurrentCell = null;
            _grid.RowCount = 0;
            _grid.ColumnCount = sheet == null ? 0 : Math.Max(26, (used?.C2 ?? 0) + 5);
            for (int c = 0; c < _grid.ColumnCount; c++)
            {
                _grid.Columns[c].HeaderText = XLHelper.GetColumnLetterFromNumber(c + 1);
                _grid.Columns[c].SortMode = DataGridViewColumnSortMode.NotSortable;
                _grid.Columns[c].Visible = !sheet.Xl.Column(c + 1).IsHidden;
            }
            _grid.RowCount = sheet == null ? 0 : Math.Max(60, (used?.R2 ?? 0) + 30);
            for (int r = 0; r < _grid.RowCount; r++)
            {
                _grid.Rows[r].HeaderCell.Value = (r + 1).ToString();
                _grid.Rows[r].Visible = !sheet.Xl.Row(r + 1).IsHidden;
            }
            if (_application.Selection is Range selection && selection.Worksheet == sheet) Select(selection);
            _grid.Invalidate();
            _selecting = false;
        }

        private string CellText(int row, int column)
        {
            if (_shown == null) return "";
            lock (WorksheetFunction.Calculation)
            {
                var cell = _shown.Xl.Cell(row, column);
                try
                {
                    return cell.GetFormattedString();
                }
                catch (Exception)
                {
                    return "=" + cell.FormulaA1;
                }
            }
        }

        private void OnGridSelection()
        {
            if (_selecting || _shown == null || _grid.SelectedCells.Count == 0) return;
            var areas = _grid.SelectedCells.Cast<DataGridViewCell>()
                .OrderBy(c => c.RowIndex).ThenBy(c => c.ColumnIndex)
                .Select(c => new Area(c.RowIndex + 1, c.ColumnIndex + 1, c.RowIndex + 1, c.ColumnIndex + 1)).ToList();
            var rows = areas.Select(a => a.R1).Distinct().Count();
            var columns = areas.Select(a => a.C1).Distinct().Count();
            if (rows * columns == areas.Count)
            {
                areas = new List<Area> { Area.Bounding(areas[0], areas[areas.Count - 1]) };
            }
            _application.Selection = new Range(_shown, areas);
        }

        private void OpenFile()
        {
            using (var dialog = new OpenFileDialog { Filter = "Excel workbooks|*.xlsx;*.xlsm|All files|*.*" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK) _application.Workbooks.Open(dialog.FileName);
            }
        }
    }
}
