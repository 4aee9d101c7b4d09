/*
 * Checks the ribbon right after start, the help button, and what a failing button handler leaves
 * behind. All of it runs against the host fixture shared by the "Host" collection. Tests in one
 * xUnit collection share a single HostFixture and never run in parallel, so each constructor first
 * calls CloseAll. The tests press ribbon controls through the fixture and read back captions,
 * enabled and shown states. The error test counts on CloseAll leaving no workbook open.
 */
using System.Linq;
using System.Windows.Forms;
using BellaTro.Ribbon.Tests.Support;
using Xunit;

namespace BellaTro.Ribbon.Tests
{
    [Collection("Host")]
    public class AddinStartTests
    {
        private readonly HostFixture _host;

        public AddinStartTests(HostFixture host)
        {
            _host = host;
            _host.CloseAll();
        }

        [Fact]
        public void StartShowsTheRibbonForTheOpenWorkbook()
        {
            _host.Open("start.xlsx", wb => wb.AddWorksheet("Sheet1").Cell(1, 1).Value = 1);

            // The group captions are the texts of the children of the first control inside the one
            // control named "BellaTroRibbon". Single throws when that control is missing or found
            // twice, so the test fails before any group is compared.
            foreach (var group in new[] { "Analyzer", "Visualize Structure", "Risk Management", "PDF Reporting", "My BellaTro", "Direct Inspection", "Analysis" })
                Assert.Contains(group, _host.Ui(() => _host.Excel.MainWindow.RibbonArea.Controls.Find("BellaTroRibbon", true).Single().Controls[0].Controls.Cast<Control>().Select(c => c.Text).ToList()));
            Assert.Equal("Analyze Now", _host.Caption(Ids.AnalyzeNow));
            Assert.Equal("<Not analyzed yet>", _host.Caption(Ids.LastAnalysisDate));
            foreach (var id in new[] { Ids.AnalyzeNow, Ids.Highlighter, Ids.Unhide, Ids.ProtectionManager, Ids.Settings })
                Assert.True(_host.Enabled(id), id);
            // Before an analysis every result button is disabled, while the tools checked above
            // are already usable.
            foreach (var id in Ids.ResultButtons)
                Assert.False(_host.Enabled(id), id);
            Assert.False(_host.Shown(Ids.SheetManager));
        }

        [Fact]
        public void HelpOpensTheHelpPage()
        {
            _host.Open("help.xlsx", wb => wb.AddWorksheet("Sheet1"));

            _host.Click(Ids.Help);

            // Opened is polled until it holds the help address; the last argument only names what
            // was awaited.
            _host.WaitUntil(() => _host.Opened.Contains("https://www.bellatro.example/help/"), 20, "the help page to open");
        }

        [Fact]
        public void AnErrorInAButtonHandlerReachesOnErrorAndResetsTheRibbon()
        {
            // With no workbook open there is no worksheet state for the protection manager.
            _host.ClickLater(Ids.ProtectionManager);

            // The error box has an empty title, so it is both found and answered by the empty
            // string.
            var message = _host.WaitForForm("");
            Assert.StartsWith("Something went wrong with the BellaTro Ribbon.", _host.MessageOf(message));
            _host.Answer("");
            // Settings was enabled before the click, so seeing it disabled marks the end of the
            // reset; only then are the other states read.
            _host.WaitUntil(() => !_host.Enabled(Ids.Settings), 20, "the ribbon to reset");
            // Help needs no login or analysis either.
            foreach (var id in new[] { Ids.AnalyzeNow, Ids.Highlighter, Ids.Unhide, Ids.Help })
                Assert.True(_host.Enabled(id), id);
            foreach (var id in Ids.ResultButtons.Concat(new[] { Ids.Settings }))
                Assert.False(_host.Enabled(id), id);
        }
    }
}
