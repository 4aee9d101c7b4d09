/*
 * Builds its list once, in the constructor, from the active workbook's visible worksheets.
 * Double-click, OK or Enter activates the selected sheet and closes the form with DialogResult.OK,
 * while Cancel and Escape activate nothing.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;

namespace BellaTro.Ribbon.SheetNavigator
{
    /// <summary>
    /// The sheet picker: lists the visible sheets of the active workbook and activates the one the
    /// user picks (double-click, Enter or OK).
    /// </summary>
    internal class SelectSheetForm : Form
    {
        private ListBox SheetList;
        private Button OkButton;
        private Button CancelButton1;

        public SelectSheetForm()
        {
            InitializeComponent();
            // An active workbook is required; with none, ActiveWorkbook is null and the
            // constructor throws.
            var workbook = AddinModule.CurrentInstance.ExcelApp.ActiveWorkbook;
            // Hidden and very hidden sheets are left out, since only xlSheetVisible passes.
            var sheets = workbook.Worksheets.Cast<Worksheet>()
                .Where(x => x.Visible == XlSheetVisibility.xlSheetVisible)
                .ToArray();
            SheetList.DisplayMember = nameof(Worksheet.Name);
            SheetList.Items.AddRange(sheets);
            SheetList.SelectedItem = workbook.ActiveSheet as Worksheet;
        }

        private void ActivateSelectedSheet(object sender, EventArgs e)
        {
            // With no item selected, the form stays open.
            if (!(SheetList.SelectedItem is Worksheet sheet)) return;
            sheet.Activate();
            DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeComponent()
        {
            SheetList = new ListBox { Name = "SheetList", Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(260, 200) };
            OkButton = new Button { Name = "OkButton", Text = "OK", Location = new System.Drawing.Point(116, 222) };
            CancelButton1 = new Button { Name = "CancelButton1", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(197, 222) };
            SheetList.DoubleClick += ActivateSelectedSheet;
            OkButton.Click += ActivateSelectedSheet;
            SuspendLayout();
            Controls.AddRange(new Control[] { SheetList, OkButton, CancelButton1 });
            AcceptButton = OkButton;
            CancelButton = CancelButton1;
            ClientSize = new System.Drawing.Size(284, 257);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "SelectSheetForm";
            Text = "Go to sheet";
            ResumeLayout(false);
        }
    }
}
