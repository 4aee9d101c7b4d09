/*
 * Checks the Unhide Everything/Rehide button, the Sheet Manager task pane and the Ctrl+Shift+T
 * sheet picker against workbooks built with ClosedXML. Saved makes Excel save the workbook, and
 * State turns the saved file into a comma-separated string, so each assertion compares what Excel
 * actually wrote. The Sheet Manager tests open the pane with SheetManager. They then set radio
 * buttons and check boxes in its table on the UI thread, relying on the order of controls in each
 * row's panel.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BellaTro.Ribbon.Tests.Support;
using ClosedXML.Excel;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace BellaTro.Ribbon.Tests
{
    /// <summary>Unhide Everything / Rehide, the Sheet Manager and the sheet picker.</summary>
    [Collection("Host")]
    public class SheetTests
    {
        private readonly HostFixture _host;

        public SheetTests(HostFixture host)
        {
            _host = host;
            _host.CloseAll();
        }

        private static void Hidden(XLWorkbook wb)
        {
            var data = wb.AddWorksheet("Data");
            for (int r = 1; r <= 6; r++)
                for (int c = 1; c <= 4; c++) data.Cell(r, c).Value = r * c;
            // Data holds r*c in rows 1 to 6 and columns 1 to 4, for example 6 in C2; rows 2 and 3
            // and column 2 are hidden inside the data.
            data.Rows(2, 3).Hide();
            data.Column(2).Hide();
            // A block at the used range's last row and column.
            data.Row(6).Hide();
            data.Column(4).Hide();
            wb.AddWorksheet("Hidden").Visibility = XLWorksheetVisibility.Hidden;
            wb.AddWorksheet("VeryHidden").Visibility = XLWorksheetVisibility.VeryHidden;
        }

        private static string State(XLWorkbook wb)
        {
            var data = wb.Worksheet("Data");
            // Rows 1 to 7 and columns 1 to 5 are checked, one past the data each way, so anything
            // hidden just outside the used range would also show. Hidden rows come first, then
            // columns, then every sheet's name and visibility.
            return string.Join(",", Enumerable.Range(1, 7).Where(r => data.Row(r).IsHidden).Select(r => "r" + r)
                .Concat(Enumerable.Range(1, 5).Where(c => data.Column(c).IsHidden).Select(c => "c" + c))
                .Concat(wb.Worksheets.Select(s => s.Name + ":" + s.Visibility)));
        }

        private string Saved(Excel.Workbook workbook)
        {
            _host.Ui(() => workbook.Save());
            // The bytes are read into memory so ClosedXML works on a copy and keeps no handle on
            // the file Excel has open.
            return State(new XLWorkbook(new MemoryStream(File.ReadAllBytes(workbook.FullName))));
        }

        [Fact]
        public void UnhideEverythingThenRehideRestoresWhatWasHidden()
        {
            var workbook = _host.Open("hidden.xlsx", Hidden);
            var before = Saved(workbook);
            Assert.Equal("r2,r3,r6,c2,c4,Data:Visible,Hidden:Hidden,VeryHidden:VeryHidden", before);

            _host.Click(Ids.Unhide);

            // After Unhide Everything no row or column is hidden, and all three sheets are
            // visible, the very hidden one included.
            Assert.Equal("Data:Visible,Hidden:Visible,VeryHidden:Visible", Saved(workbook));
            Assert.Equal("Rehide", _host.Caption(Ids.Unhide));
            Assert.Equal(11, _host.Image(Ids.Unhide));

            _host.Click(Ids.Unhide);

            // Rehide must give back exactly the first saved state, including VeryHidden's very
            // hidden level; the caption and image index switch back with it.
            Assert.Equal(before, Saved(workbook));
            Assert.Equal("Unhide Everything", _host.Caption(Ids.Unhide));
            Assert.Equal(10, _host.Image(Ids.Unhide));
        }

        /// <summary>Opens the Sheet Manager and waits for a row (name and panel) per sheet.</summary>
        private Control SheetManager(int sheets)
        {
            // The ribbon button stays hidden, as the designer sets it; its handler opens the pane.
            void Toggle() => _host.Ui(() => typeof(AddinModule).GetMethod("SheetManagerButton_OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(_host.Module, new object[] { null, null, false }));
            Toggle();
            // When the first call leaves the pane hidden, a second call opens it, so the table is
            // looked up in a visible pane.
            if (!_host.Ui(() => _host.Module.SheetManagerTaskPane.Visible)) Toggle();
            var table = _host.Ui(() => _host.Module.SheetManagerTaskPane.Controls.Find("SheetTable", true).Single());
            // Each sheet adds a name label and a visibility panel to the table, so three sheets
            // mean six controls.
            _host.WaitUntil(() => _host.Ui(() => table.Controls.Count == 2 * sheets), 20, "the sheet rows");
            return table;
        }

        [Fact]
        public void TheSheetManagerHidesASheet()
        {
            var workbook = _host.Open("manager.xlsx", Hidden);
            var table = SheetManager(3);

            _host.Ui(() =>
            {
                var names = table.Controls.OfType<Label>().Select(l => l.Text).ToList();
                Assert.Equal(new[] { "Data", "Hidden", "VeryHidden" }, names);
                Assert.True(table.Controls.OfType<Label>().First().Font.Bold);
                var visibility = table.Controls.OfType<Panel>().ToList();
                Assert.True(((RadioButton)visibility[1].Controls[1]).Checked);
                // Within a panel the radio buttons go Visible, Hidden, Very hidden: Hidden has its
                // second checked and VeryHidden its third.
                Assert.True(((RadioButton)visibility[2].Controls[2]).Checked);
                ((RadioButton)visibility[1].Controls[0]).Checked = true;
                ((RadioButton)visibility[0].Controls[1]).Checked = true;
            });

            // Hidden is made visible before Data is hidden, so a visible sheet remains; Data's
            // rows and columns keep their hidden state.
            Assert.Equal("r2,r3,r6,c2,c4,Data:Hidden,Hidden:Visible,VeryHidden:VeryHidden", Saved(workbook));
            Assert.Equal("manager.xlsx/Hidden", _host.Ui(() => _host.Module.SessionManager.CurrentWorkbook.Name + "/" + ((Excel.Worksheet)workbook.ActiveSheet).Name));
        }

        [Fact]
        public void TheSheetManagerActivatesOnlyAClickedVisibleSheetAndKeepsOneVisible()
        {
            var workbook = _host.Open("rows.xlsx", wb =>
            {
                wb.AddWorksheet("One");
                wb.AddWorksheet("Two");
                wb.AddWorksheet("Away").Hide();
            });
            var table = SheetManager(3);

            _host.Ui(() =>
            {
                // Control has no public way to raise Click, so the protected OnClick is invoked
                // through reflection.
                void Click(Control control) => control.GetType().GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(control, new object[] { EventArgs.Empty });
                // Neither the table around the rows nor a hidden sheet's name activates a sheet.
                Click(table);
                Click(table.Controls.OfType<Label>().Single(l => l.Text == "Away"));
                Assert.Equal("One", ((Excel.Worksheet)workbook.ActiveSheet).Name);
                // Two is hidden; hiding One, the last visible sheet, is refused.
                ((RadioButton)table.Controls.OfType<Panel>().ToList()[1].Controls[1]).Checked = true;
                ((RadioButton)table.Controls.OfType<Panel>().ToList()[0].Controls[1]).Checked = true;
                // The refused hide leaves One's Visible radio button checked.
                Assert.True(((RadioButton)table.Controls.OfType<Panel>().ToList()[0].Controls[0]).Checked);
            });

            // Visibility is read straight from Excel; the check maps anything not visible to
            // "Hidden".
            Assert.Equal("One:Visible,Two:Hidden,Away:Hidden", string.Join(",", _host.Ui(() =>
                workbook.Worksheets.Cast<Excel.Worksheet>().Select(w => w.Name + ":" + (w.Visible == Excel.XlSheetVisibility.xlSheetVisible ? "Visible" : "Hidden")).ToList())));
        }

        [Fact]
        public void TheSheetManagersProtectionRowsShowAPasswordAndKeepWhatAProtectionAllows()
        {
            const XLSheetProtectionElements allowed = XLSheetProtectionElements.SelectEverything | XLSheetProtectionElements.FormatCells | XLSheetProtectionElements.Sort;
            var workbook = _host.Open("guarded.xlsx", wb =>
            {
                // Open is protected without a password but with the elements in allowed; Secret
                // gets a password.
                wb.AddWorksheet("Open").Protection.Protect(allowed);
                wb.AddWorksheet("Secret").Protect("pw");
            });
            var table = SheetManager(2);

            _host.Ui(() =>
            {
                ((Button)_host.Module.SheetManagerTaskPane.Controls.Find("SheetProtectionButton", true).Single()).PerformClick();
                var rows = table.Controls.OfType<Panel>().ToList();
                Assert.True(((RadioButton)rows[0].Controls[1]).Checked && !((CheckBox)rows[0].Controls[2]).Checked);
                // After SheetProtectionButton switches the rows to protection, each panel's second
                // control is checked for a protected sheet and its third, the password box, only
                // for Secret.
                Assert.True(((RadioButton)rows[1].Controls[1]).Checked && ((CheckBox)rows[1].Controls[2]).Checked);
            });
            // A cancelled Protect Sheet dialog leaves the sheet protected as it was.
            _host.Later(() => ((CheckBox)table.Controls.OfType<Panel>().First().Controls[2]).Checked = true);
            _host.Answer("Protect Sheet", DialogResult.Cancel);
            _host.WaitUntil(() => _host.Ui(() => ((Excel.Worksheet)workbook.Worksheets["Open"]).ProtectContents), 20, "Open to stay protected");

            // A copy is saved so ClosedXML can read what Excel holds without saving the workbook
            // itself; the allowed elements and Secret's password must survive the cancelled
            // dialog.
            var path = Path.Combine(_host.Home, "guarded-copy.xlsx");
            _host.Ui(() => workbook.SaveCopyAs(path));
            var saved = new XLWorkbook(path);
            Assert.True(saved.Worksheet("Open").Protection.IsProtected);
            Assert.Equal(allowed, saved.Worksheet("Open").Protection.AllowedElements);
            Assert.True(saved.Worksheet("Secret").Protection.IsPasswordProtected);
        }

        [Fact]
        public void TheSheetPickerActivatesTheChosenSheet()
        {
            _host.PressKeys(Keys.Control | Keys.Shift | Keys.T);
            System.Threading.Thread.Sleep(300);
            // The constructor closed every workbook, so the shortcut must open no picker; the
            // pause gives the queued key press time to run.
            Assert.DoesNotContain(_host.Forms(), f => f.Text == "Go to sheet");

            var workbook = _host.Open("picker.xlsx", wb => { Hidden(wb); wb.AddWorksheet("Last"); });
            _host.PressKeys(Keys.Control | Keys.Shift | Keys.T);
            var picker = _host.WaitForForm("Go to sheet");
            // The picker lists only visible sheets, as worksheet objects, so Hidden and VeryHidden
            // are left out and index 1 is Last.
            Assert.Equal(new[] { "Data", "Last" }, _host.Ui(() => _host.Find<ListBox>(picker, "SheetList").Items.Cast<Excel.Worksheet>().Select(s => s.Name).ToArray()));
            _host.Ui(() => _host.Find<ListBox>(picker, "SheetList").SelectedIndex = 1);
            _host.Press(picker, "OkButton");

            // The session manager is polled because OK is pressed without waiting.
            _host.WaitUntil(() => _host.Ui(() => _host.Module.SessionManager.CurrentWorksheet?.Name) == "Last", 20, "the sheet to activate");
            Assert.Equal("Last", _host.Ui(() => ((Excel.Worksheet)workbook.ActiveSheet).Name));
        }
    }
}
