using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BellaTro.Ribbon.BrowserWindow;
using BellaTro.Ribbon.Tests.Support;
using ClosedXML.Excel;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace BellaTro.Ribbon.Tests
{
    [Collection("Host")]
    public class AnalysisTests
    {
        private readonly HostFixture _host;

        public AnalysisTests(HostFixture host)
        {
            _host = host;
            _host.CloseAll();
            _host.UseServer(_host.Server.Url);
            _host.StoreCredentials(HostFixture.User, HostFixture.Password);
            // Wait blocks the constructor until the token request has finished. Without it, the
            // first click could meet a signed-out user, the case the sign-in test creates on
            // purpose.
            _host.Module.UserManager.GetTokenAsync().Wait();
        }

        /// <summary>
        /// First gets 2 in A1 and the formula A1*3 in B1, and Second gets text in B2. The links
        /// test relies on First/B1 showing up as a dashboard link and on Second existing as a
        /// target.
        /// </summary>
        private static void Sheets(XLWorkbook wb)
        {
            var first = wb.AddWorksheet("First");
            first.Cell(1, 1).Value = 2;
            first.Cell(1, 2).FormulaA1 = "A1*3";
            wb.AddWorksheet("Second").Cell(2, 2).Value = "here";
        }

        /// <summary>Clicks Analyze Now and returns the captions and status bar texts seen meanwhile.</summary>
        private List<string> AnalyzeAndWatch()
        {
            // Each pass adds two entries, the caption and then the status bar text, so seen.Last()
            // is always the status bar.
            var seen = new List<string>();
            _host.ClickLater(Ids.AnalyzeNow);
            // After 30 seconds the loop just stops without failing; the caller's assertions then
            // report what did not happen.
            var end = DateTime.Now.AddSeconds(30);
            while (DateTime.Now < end)
            {
                seen.Add(_host.Caption(Ids.AnalyzeNow));
                seen.Add(_host.Ui(() => _host.Excel.StatusBar as string));
                // Finished means the status bar shows "Ready", the caption has turned to
                // "Reanalyze" and DataModel is enabled. All three are required, because each one
                // changes at its own moment.
                if (seen.Last() == "Ready" && _host.Caption(Ids.AnalyzeNow) == "Reanalyze" && _host.Enabled(Ids.DataModel)) break;
                // A failure leaves its dialog open; the caller answers it.
                if (_host.Forms().Any(f => f.Text == "Spreadsheet could not be analyzed")) break;
                // Sampling every 20 ms catches short-lived texts such as "Queued…", which the
                // first test looks for.
                Thread.Sleep(20);
            }
            return seen;
        }

        /// <summary>
        /// The named control is searched at any depth under the browser task pane, on Excel's
        /// thread. Single throws when it is absent, so callers use this only once the pane has
        /// built its browser.
        /// </summary>
        private Control BrowserView(string name) => _host.Ui(() => _host.Module.BrowserTaskPane.Controls.Find(name, true).Single());

        [Fact]
        public void AnalyzeNowUploadsTheWorkbookAndShowsTheResult()
        {
            var workbook = _host.Open("analyzed.xlsx", Sheets);

            var seen = AnalyzeAndWatch();

            Assert.Contains("Queued…", seen);
            Assert.Equal("Reanalyze", _host.Caption(Ids.AnalyzeNow));
            // The caption begins with today's date as ten characters in day/month/year form; any
            // time after it is ignored.
            Assert.Equal(DateTime.Now.ToString("dd/MM/yyyy"), _host.Caption(Ids.LastAnalysisDate).Substring(0, 10));
            Assert.Equal("(Reanalyze to refresh)", _host.Caption(Ids.ReanalyzeToRefresh));
            foreach (var button in Ids.ResultButtons) Assert.True(_host.Enabled(button), button);
            var id = _host.Ui(() => _host.Module.SessionManager.GetOrCreateWorkbookState(workbook).Id);
            Assert.Equal("analyzed.xlsx", _host.Server.Workbook(id).FileName);
            var token = _host.Module.UserManager.GetTokenAsync().Result;
            // Expected address: the server URL, the hash route with the workbook id, the visualize
            // section, the token as a query value, then independent=1 and fullscreen=true.
            _host.WaitUntil(() => BrowserView("address").Text == $"{_host.Server.Url}#/dashboard/workbooks/{id}/visualize?accessToken={token}&independent=1&fullscreen=true", 20, "the visualize section");

            _host.Click(Ids.BuyingOptions);
            _host.WaitUntil(() => _host.Opened.Contains("https://www.bellatro.example/pricing/"), 20, "the pricing page to open");

            // Analysis state is kept per workbook. A freshly opened one shows "Analyze Now", and
            // activating the analyzed one brings back "Reanalyze".
            var other = _host.Open("other.xlsx", Sheets);
            Assert.Equal("Analyze Now", _host.Caption(Ids.AnalyzeNow));
            _host.Ui(() => workbook.Activate());
            Assert.Equal("Reanalyze", _host.Caption(Ids.AnalyzeNow));
        }

        [Fact]
        public void AWorkbookTheServerCannotReadIsNotAnalyzed()
        {
            // Excel opens a workbook whatever its name says; the server's reader refuses an .xls name.
            _host.Open("renamed.xls", Sheets);

            // The loop stops as soon as the failure dialog is up, and the next line answers it.
            AnalyzeAndWatch();

            _host.Answer("Spreadsheet could not be analyzed");
            // Both the caption and the enabled state are awaited, since the ribbon resets only
            // after the dialog is closed.
            _host.WaitUntil(() => _host.Caption(Ids.AnalyzeNow) == "Analyze Now" && _host.Enabled(Ids.AnalyzeNow), 20, "the ribbon");
            Assert.Equal("<Not analyzed yet>", _host.Caption(Ids.LastAnalysisDate));
            foreach (var id in Ids.ResultButtons) Assert.False(_host.Enabled(id), id);
        }

        [Fact]
        public void AWorkbookAnotherProgramWroteIsAnalyzed()
        {
            // Written as openpyxl writes it: a fill without a pattern type and a formula without its result.
            var path = Path.Combine(_host.Home, "written.xlsx");
            // Disposing the ZipArchive writes the central directory and closes the FileStream from
            // File.Create, so the file is complete before Excel opens it.
            using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                const string main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main", relationships = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
                // The sheet holds 10 in A1, 20 in A2 and A1+A2 in A3 with an empty cached value.
                // The first fill in styles.xml has no patternType attribute.
                foreach (var part in new Dictionary<string, string>
                {
                    { "[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/><Override PartName=\"/xl/styles.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml\"/></Types>" },
                    { "_rels/.rels", $"<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"{relationships}/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>" },
                    { "xl/workbook.xml", $"<workbook xmlns=\"{main}\" xmlns:r=\"{relationships}\"><sheets><sheet name=\"Plan\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>" },
                    { "xl/_rels/workbook.xml.rels", $"<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"{relationships}/worksheet\" Target=\"worksheets/sheet1.xml\"/><Relationship Id=\"rId2\" Type=\"{relationships}/styles\" Target=\"styles.xml\"/></Relationships>" },
                    { "xl/worksheets/sheet1.xml", $"<worksheet xmlns=\"{main}\"><sheetData><row r=\"1\"><c r=\"A1\"><v>10</v></c></row><row r=\"2\"><c r=\"A2\"><v>20</v></c></row><row r=\"3\"><c r=\"A3\"><f>A1+A2</f><v/></c></row></sheetData></worksheet>" },
                    { "xl/styles.xml", $"<styleSheet xmlns=\"{main}\"><fonts count=\"1\"><font><sz val=\"11\"/><name val=\"Calibri\"/></font></fonts><fills count=\"2\"><fill><patternFill/></fill><fill><patternFill patternType=\"gray125\"/></fill></fills><borders count=\"1\"><border><left/><right/><top/><bottom/><diagonal/></border></borders><cellStyleXfs count=\"1\"><xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\"/></cellStyleXfs><cellXfs count=\"1\"><xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\" xfId=\"0\"/></cellXfs></styleSheet>" }
                })
                {
                    // Disposing the writer closes the entry's stream. In Create mode only one
                    // entry may be open at a time, so the next CreateEntry needs this.
                    using (var writer = new StreamWriter(zip.CreateEntry(part.Key).Open())) writer.Write(part.Value);
                }
            }
            // The file goes through Excel directly instead of the fixture's Open, so the bytes
            // stay exactly as written above.
            var workbook = _host.Ui(() => _host.Excel.Workbooks.Open(path));

            AnalyzeAndWatch();

            var id = _host.Ui(() => _host.Module.SessionManager.GetOrCreateWorkbookState(workbook).Id);
            // The null-conditional turns a missing server record into a failed comparison instead
            // of a NullReferenceException.
            Assert.Equal("written.xlsx", _host.Server.Workbook(id)?.FileName);
            Assert.Equal("Reanalyze", _host.Caption(Ids.AnalyzeNow));
        }

        [Fact]
        public void SectionButtonsShowToggleAndSwitchTheBrowserPane()
        {
            _host.Open("sections.xlsx", Sheets);
            AnalyzeAndWatch();
            var pane = _host.Ui(() => _host.Module.BrowserTaskPane);

            _host.Click(Ids.FormulaBreakdown);
            // A section button shows the pane at its section, and a second click on the same
            // button hides it.
            _host.WaitUntil(() => BrowserView("address").Text.Contains("/formulas?"), 20, "the formulas section");
            Assert.True(pane.Visible);
            _host.Click(Ids.FormulaBreakdown);
            Assert.False(pane.Visible);

            // Clicking one section after another switches the shown page while the pane stays
            // visible.
            _host.Click(Ids.Vba);
            _host.WaitUntil(() => BrowserView("address").Text.Contains("/vba?"), 20, "the vba section");
            _host.Click(Ids.RiskOverview);
            _host.WaitUntil(() => BrowserView("address").Text.Contains("/risks?"), 20, "the risks section");
            Assert.True(pane.Visible);
            Assert.Contains("BellaTro dashboard", BrowserView("page").Text);

            // The pane's own CloseButton hides it just as the toggle does.
            _host.Ui(() => ((Button)pane.Controls.Find("CloseButton", true).Single()).PerformClick());
            Assert.False(pane.Visible);
        }

        [Fact]
        public void ASectionAskedForBeforeTheLoginOpensOnExcelsThread()
        {
            _host.Open("signin.xlsx", Sheets);
            AnalyzeAndWatch();
            var pane = _host.Ui(() => _host.Module.BrowserTaskPane);
            // A pane that has not built its browser yet, and a signed-out user: the rest of the
            // click runs after the login request, off Excel's thread.
            _host.Ui(() =>
            {
                // The private _browserWrapper field is disposed and set to null through
                // reflection, so the pane has to build its browser again. Logout then signs the
                // user out, and the click has to run the sign-in first.
                var wrapper = typeof(BrowserTaskPane).GetField("_browserWrapper", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                ((IDisposable)wrapper.GetValue(pane))?.Dispose();
                wrapper.SetValue(pane, null);
                _host.Module.UserManager.Logout(true, null);
            });
            // With this flag set, WinForms throws InvalidOperationException whenever a control is
            // used off the thread that created it. Any part of the click that touches the pane
            // from the login's thread therefore fails the test.
            Control.CheckForIllegalCrossThreadCalls = true;
            try
            {
                _host.ClickLater(Ids.FormulaBreakdown);
                // The sign-in form is answered, which lets the rest of the click go on after the
                // login.
                _host.Answer("Sign in");

                // SingleOrDefault, because the address control only exists once the rebuilt
                // browser is in place; until then the empty string keeps the wait going.
                _host.WaitUntil(() => _host.Ui(() => pane.Controls.Find("address", true).SingleOrDefault()?.Text ?? "").Contains("/formulas?"), 20, "the formulas section");
                Assert.True(pane.Visible);
            }
            finally
            {
                // The flag is static and process-wide, so it is reset even when the test fails,
                // leaving the other tests unaffected.
                Control.CheckForIllegalCrossThreadCalls = false;
            }
        }

        [Fact]
        public void ARalbevelLinkSelectsTheRange()
        {
            var workbook = _host.Open("links.xlsx", Sheets);
            AnalyzeAndWatch();
            _host.Click(Ids.DataModel);
            // B1 on First holds a formula, so once the dashboard lists that cell the page has
            // loaded its links.
            _host.WaitUntil(() => BrowserView("page").Text.Contains("ralbevel://links.xlsx/First/B1"), 20, "the dashboard's links");

            _host.Ui(() =>
            {
                // "%3a" is an encoded colon, so the link's range is B2:C3. The trailing " & more"
                // must not stop the selection, as the expected $B$2:$C$3 shows.
                BrowserView("address").Text = "ralbevel://links.xlsx/Second/B2%3aC3 & more";
                // The single Button beside the address box navigates to the typed address.
                BrowserView("address").Parent.Controls.OfType<Button>().Single().PerformClick();
            });

            // Passing Type.Missing for the first parameter of Address gives the absolute A1 form,
            // such as $B$2:$C$3.
            _host.WaitUntil(() => _host.Ui(() => (_host.Excel.Selection as Excel.Range)?.Address[Type.Missing] == "$B$2:$C$3"), 20, "the selection");
            Assert.Equal("Second", _host.Ui(() => ((Excel.Worksheet)workbook.ActiveSheet).Name));
            // The grid was redrawn for the other sheet after the link selected the range, and shows it.
            var grid = _host.Find<DataGridView>(_host.Excel.MainWindow, "grid");
            // Each selected grid cell is named by its column header plus RowIndex + 1, then
            // sorted; B2:C3 therefore gives exactly B2, B3, C2 and C3.
            Assert.Equal(new[] { "B2", "B3", "C2", "C3" }, _host.Ui(() => grid.SelectedCells.Cast<DataGridViewCell>()
                .Select(c => grid.Columns[c.ColumnIndex].HeaderText + (c.RowIndex + 1)).OrderBy(a => a).ToArray()));
            // The session's current workbook and worksheet follow the link to the other sheet as
            // well.
            Assert.Equal("links.xlsx/Second", _host.Ui(() => _host.Module.SessionManager.CurrentWorkbook.Name + "/" + _host.Module.SessionManager.CurrentWorksheet.Name));
        }

        [Fact]
        public void TheDashboardUrlCarriesTheTokenButItsLogLineDoesNot()
        {
            // The id "wb 1" keeps its space, while the token's & becomes %26, so it cannot start a
            // new query parameter.
            var url = new UrlHelper(RalbevelAppSection.Risks).GetUrl("wb 1", "secret-token&x");

            Assert.Equal(_host.Server.Url + "#/dashboard/workbooks/wb 1/risks?accessToken=secret-token%26x&independent=1&fullscreen=true", url);
            // The log file is searched for anywhere under the fixture's home, and Single requires
            // exactly one.
            var log = Directory.GetFiles(_host.Home, "BellaTro.Ribbon.log", SearchOption.AllDirectories).Single();
            // The log line is awaited because it may be written after GetUrl returns. It shows the
            // address with the token replaced by ***.
            _host.WaitUntil(() => ReadShared(log).Contains("GetUrl: " + _host.Server.Url + "#/dashboard/workbooks/wb 1/risks?accessToken=***&independent"));
            // The token must appear nowhere in the log, in any line.
            Assert.DoesNotContain("secret-token", ReadShared(log));
        }

        private static string ReadShared(string path)
        {
            // FileShare.ReadWrite | FileShare.Delete lets the file open while the logger still
            // holds it for writing; a read-only share would conflict with that open handle and
            // throw IOException.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream)) return reader.ReadToEnd();
        }
    }
}
