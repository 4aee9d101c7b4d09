/*
 * Checks that the add-in's session manager and ribbon follow workbooks and sheets as Excel opens,
 * activates, adds and closes them. Each test builds an .xlsx with ClosedXML and opens it through
 * the shared fixture. It then acts on the interop objects on the UI thread and reads back the
 * current workbook/sheet name and the ribbon captions.
 */
using System;
using System.IO;
using BellaTro.Ribbon.ExtensionMethods;
using BellaTro.Ribbon.ProtectionManager;
using BellaTro.Ribbon.Tests.Support;
using ClosedXML.Excel;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace BellaTro.Ribbon.Tests
{
    /// <summary>The session follows Excel's events through AddinModule's handlers.</summary>
    [Collection("Host")]
    public class SessionTests
    {
        private readonly HostFixture _host;

        public SessionTests(HostFixture host)
        {
            _host = host;
            // All tests share one Excel through the Host collection, so workbooks left open by
            // earlier tests are closed first; otherwise they could decide which workbook is
            // current.
            _host.CloseAll();
        }

        /// <summary>
        /// Both names are read in one UI-thread call. With nothing current, the null-conditional
        /// reads leave just "/"; after opening open.xlsx the result is "open.xlsx/First".
        /// </summary>
        private string Current() => _host.Ui(() =>
            _host.Module.SessionManager.CurrentWorkbook?.Name + "/" + _host.Module.SessionManager.CurrentWorksheet?.Name);

        private static void TwoSheets(XLWorkbook wb)
        {
            wb.AddWorksheet("First").Cell(1, 1).Value = 1;
            wb.AddWorksheet("Second").Cell(1, 1).Value = 2;
            // Despite the helper's name it adds three sheets; the hidden one gives Unhide
            // Everything something to change.
            wb.AddWorksheet("Hidden").Visibility = XLWorksheetVisibility.Hidden;
        }

        [Fact]
        public void OpeningAWorkbookMakesItCurrent()
        {
            _host.Open("open.xlsx", TwoSheets);

            Assert.Equal("open.xlsx/First", Current());
            Assert.Equal("Analyze Now", _host.Caption(Ids.AnalyzeNow));
        }

        [Fact]
        public void SwitchingWorkbooksFollowsEachWorkbooksRibbonState()
        {
            var first = _host.Open("first.xlsx", TwoSheets);
            var second = _host.Open("second.xlsx", TwoSheets);
            // Only second.xlsx, opened last and so current, has Unhide clicked, so only its button
            // should read Rehide.
            _host.Click(Ids.Unhide);
            Assert.Equal("Rehide", _host.Caption(Ids.Unhide));

            _host.Ui(() => first.Activate());
            Assert.Equal("first.xlsx/First", Current());
            Assert.Equal("Unhide Everything", _host.Caption(Ids.Unhide));

            _host.Ui(() => second.Activate());
            Assert.Equal("Rehide", _host.Caption(Ids.Unhide));
        }

        [Fact]
        public void SwitchingSheetsMakesTheSheetCurrent()
        {
            var workbook = _host.Open("sheets.xlsx", TwoSheets);

            _host.Ui(() => ((Excel.Worksheet)workbook.Worksheets["Second"]).Activate());

            Assert.Equal("sheets.xlsx/Second", Current());
        }

        [Fact]
        public void ANewSheetBecomesCurrent()
        {
            var workbook = _host.Open("new.xlsx", TwoSheets);

            _host.Ui(() => workbook.Worksheets.Add());

            // With First, Second and Hidden already present, the added sheet is expected to be
            // named Sheet4 and to become current.
            Assert.Equal("new.xlsx/Sheet4", Current());
        }

        [Fact]
        public void ClosingAWorkbookDropsItsStateAndTheNextOneBecomesCurrent()
        {
            _host.Open("stays.xlsx", TwoSheets);
            var closing = _host.Open("closing.xlsx", TwoSheets);
            _host.Click(Ids.Unhide);

            Assert.True(_host.Ui(() => closing.Close()));

            Assert.Equal("stays.xlsx/First", Current());
            Assert.False(_host.Ui(() => _host.Excel.Workbooks.Count == 2));
            Assert.Equal("Unhide Everything", _host.Caption(Ids.Unhide));
            // Reading closing.xlsx back from disk shows its Hidden sheet still hidden, so the
            // unhidden state did not reach the file when it closed.
            Assert.Equal(XLWorksheetVisibility.Hidden, new XLWorkbook(Path.Combine(_host.Home, "closing.xlsx")).Worksheet("Hidden").Visibility);
        }

        [Fact]
        public void PasswordProbingTellsPasswordsApartAndKeepsTheSheetProtected()
        {
            var workbook = _host.Open("probe.xlsx", wb =>
            {
                wb.AddWorksheet("Plain").Protect();
                wb.AddWorksheet("Secret").Protect("pw");
            });
            var service = new ProtectionService();

            _host.Ui(() =>
            {
                var plain = (Excel.Worksheet)workbook.Worksheets["Plain"];
                var secret = (Excel.Worksheet)workbook.Worksheets["Secret"];
                Assert.False(service.IsPasswordProtected(plain));
                Assert.True(service.IsPasswordProtected(secret));
                Assert.True(plain.ProtectContents && secret.ProtectContents);
                // A wrong password makes Unprotect return false and leaves Secret protected.
                Assert.False(service.Unprotect(secret, "wrong"));
                Assert.True(secret.ProtectContents);
            });
        }

        [Fact]
        public void ASheetWithoutFormulasHasNoFormulaCells()
        {
            var workbook = _host.Open("formulas.xlsx", wb =>
            {
                wb.AddWorksheet("Values").Cell(1, 1).Value = 3;
                wb.AddWorksheet("Formulas").Cell(2, 2).FormulaA1 = "1+1";
            });

            _host.Ui(() =>
            {
                // GetFormulaCells gives null, not an empty range, for a sheet without formulas;
                // the interop Address indexer takes Type.Missing for its optional argument.
                Assert.Null(((Excel.Worksheet)workbook.Worksheets["Values"]).GetFormulaCells());
                Assert.Equal("$B$2", ((Excel.Worksheet)workbook.Worksheets["Formulas"]).GetFormulaCells().Address[Type.Missing]);
            });
        }
    }
}
