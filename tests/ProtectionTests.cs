/*
 * Exercises the protection manager task pane against live worksheets: highlighting unlocked cells,
 * refusing changes on protected sheets, and the paged table of sheets to protect. Each test builds
 * a workbook with ClosedXML, opens the pane through the ribbon button and presses a tab. It then
 * drives the pane's controls on the UI thread through the fixture's Ui and Later helpers. A cell
 * counts as highlighted when one of its format conditions carries the UnlockedCells formula. Some
 * tests click the ribbon button again at the end, which the first test shows removes the
 * highlighting.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BellaTro.Ribbon.ProtectionManager;
using BellaTro.Ribbon.Tests.Support;
using ClosedXML.Excel;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace BellaTro.Ribbon.Tests
{
    [Collection("Host")]
    public class ProtectionTests
    {
        /// <summary>
        /// Formula of the conditional format that marks a cell; it always evaluates to TRUE, and
        /// its marker text lets a highlight be told apart from any other format condition.
        /// </summary>
        private const string UnlockedCells = "=IF(TRUE, TRUE, \"ProtectionManager UnlockedCells\")";
        private readonly HostFixture _host;

        public ProtectionTests(HostFixture host)
        {
            _host = host;
            _host.CloseAll();
        }

        /// <summary>
        /// Clicks the ribbon button, reads the task pane from the module on the UI thread and
        /// presses the named tab, returning the pane for control lookups.
        /// </summary>
        private Form OpenPane(string tab)
        {
            _host.Click(Ids.ProtectionManager);
            var pane = _host.Ui(() => _host.Module.ProtectionManagerTaskPane);
            _host.Press(pane, tab);
            return pane;
        }

        /// <summary>
        /// True when any format condition on the cell has the marker formula; the interop objects
        /// are read inside Ui.
        /// </summary>
        private bool Highlighted(Excel.Worksheet sheet, string cell) =>
            _host.Ui(() => sheet.Range[cell].FormatConditions.Cast<Excel.FormatCondition>().Any(c => c.Formula1 == UnlockedCells));

        [Fact]
        public void HighlightingUnlockedCellsFollowsUnlockAndLock()
        {
            // B2 and D6 start unlocked, A1 holds a value and stays locked, and C3 is empty and
            // locked as cells are by default.
            var workbook = _host.Open("unlocked.xlsx", wb =>
            {
                var sheet = wb.AddWorksheet("Sheet1");
                sheet.Cell(1, 1).Value = "locked";
                sheet.Cell(2, 2).Style.Protection.Locked = false;
                sheet.Cell(6, 4).Style.Protection.Locked = false;
            });
            var sheet = _host.Ui(() => (Excel.Worksheet)workbook.ActiveSheet);
            var pane = OpenPane("unlockCells");

            // Checking the box must highlight exactly the unlocked cells at once, with no wait.
            _host.Ui(() => _host.Find<CheckBox>(pane, "highlightUnlockedCells").Checked = true);
            Assert.True(Highlighted(sheet, "B2") && Highlighted(sheet, "D6"));
            Assert.False(Highlighted(sheet, "A1") || Highlighted(sheet, "C3"));

            // Unlocking C3 and locking B2 are awaited with WaitUntil rather than checked at once,
            // and C3 must still be unlocked after B2 is locked.
            _host.Ui(() => sheet.Range["C3"].Select());
            _host.Press(pane, "unlockCellsButton");
            _host.WaitUntil(() => Highlighted(sheet, "C3"), 20, "C3 to be highlighted");
            _host.Ui(() => sheet.Range["B2"].Select());
            _host.Press(pane, "lockCellsButton");
            _host.WaitUntil(() => !Highlighted(sheet, "B2"), 20, "B2 to lose its highlight");
            Assert.False((bool)_host.Ui(() => sheet.Range["C3"].Locked));

            // Clearing the box removes every highlight; re-checking it and then clicking the
            // ribbon button must still leave D6 without one.
            _host.Ui(() => _host.Find<CheckBox>(pane, "highlightUnlockedCells").Checked = false);
            Assert.False(Highlighted(sheet, "C3") || Highlighted(sheet, "D6"));
            _host.Ui(() => _host.Find<CheckBox>(pane, "highlightUnlockedCells").Checked = true);
            _host.Click(Ids.ProtectionManager);
            Assert.False(Highlighted(sheet, "D6"));
        }

        [Fact]
        public void ProtectedSheetsRefuseChangesToTheirCells()
        {
            var workbook = _host.Open("refuse.xlsx", wb =>
            {
                // Plain is protected without a password and Secret with one, so both refusal
                // messages can be reached.
                wb.AddWorksheet("Plain").Protect();
                wb.AddWorksheet("Secret").Protect("pw");
            });
            var pane = OpenPane("unlockCells");

            _host.Press(pane, "unlockCellsButton");
            // The refusal has an empty title, so the message is matched by the start of its text.
            Assert.Equal("Please unprotect the worksheet to start unlocking cells.", _host.WaitForMessage("", "Please"));
            _host.Answer("");

            _host.Ui(() => ((Excel.Worksheet)workbook.Worksheets["Secret"]).Activate());
            // Later is used because setting Checked brings up a modal message; once that is
            // answered, the pane must clear the box again.
            _host.Later(() => _host.Find<CheckBox>(pane, "highlightUnlockedCells").Checked = true);
            Assert.StartsWith("Unlocked cells cannot be highlighted", _host.WaitForMessage("", "Unlocked"));
            _host.Answer("");
            _host.WaitUntil(() => !_host.Ui(() => _host.Find<CheckBox>(pane, "highlightUnlockedCells").Checked), 20, "the box to be cleared");
            _host.Click(Ids.ProtectionManager);
        }

        [Fact]
        public void TheProtectSheetsTabProtectsPagesAndActivates()
        {
            // S3 gets these allowed actions so the test can check that the pane's password check
            // leaves them as they were.
            const XLSheetProtectionElements allowed = XLSheetProtectionElements.SelectEverything | XLSheetProtectionElements.FormatCells | XLSheetProtectionElements.Sort;
            var workbook = _host.Open("protect.xlsx", wb =>
            {
                // Twelve sheets at ten a page give a first page S1 to S10 and a second with S11
                // and S12; S11 is hidden but still listed.
                for (int i = 1; i <= 12; i++) wb.AddWorksheet("S" + i);
                wb.Worksheet("S3").Protection.Protect(allowed);
                wb.Worksheet("S11").Hide();
            });
            var pane = OpenPane("protectSheets");
            var table = _host.Find<TableLayoutPanel>(pane, "SheetTable");
            _host.WaitUntil(() => _host.Ui(() => table.Controls.OfType<Label>().Count(l => l.Visible)) == 10, 20, "the first page");
            Assert.True(_host.Ui(() => _host.Find<Button>(pane, "nextButton").Enabled && !_host.Find<Button>(pane, "previousButton").Enabled));

            // Panel 1 in the table is S2's row: its first box toggles protection and, as the later
            // steps show, its second asks for a password through the Protect Sheet dialog.
            var protect = _host.Ui(() => table.Controls.OfType<Panel>().ToList()[1].Controls.OfType<CheckBox>().ToList());
            _host.Ui(() => protect[0].Checked = true);
            var s2 = _host.Ui(() => (Excel.Worksheet)workbook.Worksheets["S2"]);
            Assert.True(_host.Ui(() => s2.ProtectContents));
            // The page's check for a password leaves what S3's protection allows.
            var path = System.IO.Path.Combine(_host.Home, "protect-copy.xlsx");
            // The allowed elements are read back through ClosedXML from a saved copy, since
            // SaveCopyAs leaves the open workbook as it is.
            _host.Ui(() => workbook.SaveCopyAs(path));
            Assert.Equal(allowed, new XLWorkbook(path).Worksheet("S3").Protection.AllowedElements);
            // A cancelled Protect Sheet dialog leaves the sheet protected.
            _host.Later(() => protect[1].Checked = true);
            _host.Answer("Protect Sheet", DialogResult.Cancel);
            // After the cancel, the password box must return to unchecked while S2 stays
            // protected.
            _host.WaitUntil(() => _host.Ui(() => s2.ProtectContents && !protect[1].Checked), 20, "S2 to stay protected");
            _host.Later(() => protect[1].Checked = true);
            var dialog = _host.WaitForForm("Protect Sheet");
            _host.Type(dialog, "password", "pw2");
            _host.Answer("Protect Sheet");
            // Typing pw2 and confirming must give S2 a password and keep the box checked, with S1
            // still active, so toggling boxes does not switch sheets.
            _host.WaitUntil(() => _host.Ui(() => new ProtectionService().IsPasswordProtected(s2)), 20, "the password");
            Assert.True(_host.Ui(() => protect[1].Checked));
            Assert.Equal("S1", _host.Ui(() => ((Excel.Worksheet)workbook.ActiveSheet).Name));

            _host.Press(pane, "nextButton");
            // The next page must show only S11 and S12, in that order.
            _host.WaitUntil(() => _host.Ui(() => table.Controls.OfType<Label>().Where(l => l.Visible).Select(l => l.Text).SequenceEqual(new[] { "S11", "S12" })), 20, "the second page");
            // Label has no public way to raise a click, so the protected OnClick is invoked
            // through reflection with empty event arguments.
            void ClickName(string name) => _host.Ui(() => table.Controls.OfType<Label>().First(l => l.Text == name).GetType()
                .GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(table.Controls.OfType<Label>().First(l => l.Text == name), new object[] { EventArgs.Empty }));
            // A hidden sheet's name activates nothing.
            ClickName("S11");
            Assert.Equal("S1", _host.Ui(() => ((Excel.Worksheet)workbook.ActiveSheet).Name));
            ClickName("S12");
            // Clicking a visible sheet's name makes it current, checked through the session
            // manager's workbook and worksheet names.
            Assert.Equal("protect.xlsx/S12", _host.Ui(() => _host.Module.SessionManager.CurrentWorkbook.Name + "/" + _host.Module.SessionManager.CurrentWorksheet.Name));
            _host.Click(Ids.ProtectionManager);
        }
    }
}
