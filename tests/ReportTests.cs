/*
 * Checks the report downloads and the risks workbook export end to end, from ribbon buttons to
 * files in the documents folder that the fixture sees opened. The constructor deletes leftover
 * files, records the folder listing and signs in with stored credentials. It then builds and
 * analyses a two-sheet workbook and notes how many files had been opened so far. Dispose deletes
 * whatever appeared after the listing was taken. WaitForDownload compares the folder with that
 * listing and reads the opened list only past the noted count, so each test sees only its own
 * files.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BellaTro.Ribbon.Reports;
using BellaTro.Ribbon.Settings;
using BellaTro.Ribbon.Tests.Support;
using ClosedXML.Excel;
using Xunit;

namespace BellaTro.Ribbon.Tests
{
    /// <summary>PDF reports and the risks export, saved in My Documents and opened.</summary>
    [Collection("Host")]
    public class ReportTests : IDisposable
    {
        /// <summary>
        /// SpecialFolder.Personal resolves to the user's documents folder, where every expected
        /// download path in these tests lies.
        /// </summary>
        private static readonly string MyDocuments = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        private readonly HostFixture _host;
        /// <summary>
        /// Folder listing taken before the test; anything not in it counts as new and is deleted in
        /// Dispose.
        /// </summary>
        private readonly string[] _before;
        /// <summary>
        /// Number of files the fixture had recorded as opened before this test; earlier entries are
        /// skipped.
        /// </summary>
        private readonly int _openedBefore;

        public ReportTests(HostFixture host)
        {
            // Old reports are removed before the listing, so a leftover cannot push the expected
            // base name to a numbered one.
            foreach (var file in Directory.GetFiles(MyDocuments, "Quarterly report*.pdf").Concat(Directory.GetFiles(MyDocuments, "Risks_Quarterly*.xlsx")))
                File.Delete(file);
            _before = Directory.GetFiles(MyDocuments);
            _host = host;
            _host.CloseAll();
            _host.UseServer(_host.Server.Url);
            _host.StoreCredentials(HostFixture.User, HostFixture.Password);
            _host.Module.UserManager.GetTokenAsync().Wait();
            // Clearing SuppressWarningForm makes the risks export ask first, as the warning tests
            // need.
            _host.Ui(() => { using (var settings = new RibbonRegistrySettings()) settings.SuppressWarningForm = false; });
            _host.Open("Quarterly.xlsx", wb =>
            {
                var sheet = wb.AddWorksheet("Sales");
                sheet.Cell(1, 1).Value = 5;
                // B1 multiplies by a literal and B2 reads another sheet, giving the two risks the
                // export test expects.
                sheet.Cell(1, 2).FormulaA1 = "A1*1.21";
                sheet.Cell(2, 2).FormulaA1 = "Costs!A1";
                wb.AddWorksheet("Costs").Cell(1, 1).Value = 3;
            });
            _host.Click(Ids.AnalyzeNow);
            // The reports need a finished analysis, so the Full Report button being enabled is
            // awaited along with the caption.
            _host.WaitUntil(() => _host.Caption(Ids.AnalyzeNow) == "Reanalyze" && _host.Enabled(Ids.FullReport), 30, "the analysis");
            _openedBefore = _host.Opened.Length;
        }

        public void Dispose()
        {
            foreach (var file in New()) File.Delete(file);
        }

        /// <summary>
        /// Files present now but absent from the starting listing, sorted by path.
        /// </summary>
        private string[] New() => Directory.GetFiles(MyDocuments).Except(_before).OrderBy(f => f).ToArray();

        private string WaitForDownload(int count)
        {
            // Only what this test opened counts: an earlier test may have opened a file of the same name.
            _host.WaitUntil(() => New().Length == count && New().All(_host.Opened.Skip(_openedBefore).Contains), 30, "the download to be saved and opened");
            // With one download this is the only new file.
            return New().Last();
        }

        [Fact]
        public void FullReportIsSavedUnderAUniqueNameAndOpened()
        {
            _host.Click(Ids.FullReport);
            // The second download waits for the idle caption; the same base name must then gain a
            // (1) suffix instead of overwriting the first file.
            var first = WaitForDownload(1);
            _host.WaitUntil(() => _host.Caption(Ids.FullReport) == "Full Report", 20, "the button to come back");
            _host.Click(Ids.FullReport);
            WaitForDownload(2);

            Assert.Equal(Path.Combine(MyDocuments, "Quarterly report.pdf"), first);
            Assert.Equal(new[] { "Quarterly report(1).pdf", "Quarterly report.pdf" }, New().Select(Path.GetFileName));
            // Decoding the bytes as ASCII is enough to find the PDF header and the title text.
            var pdf = Encoding.ASCII.GetString(File.ReadAllBytes(first));
            Assert.StartsWith("%PDF", pdf);
            Assert.Contains("Quarterly - Full report", pdf);
        }

        [Fact]
        public void SummaryReportIsSaved()
        {
            _host.Click(Ids.SummaryReport);

            Assert.Contains("Quarterly - Summary report", Encoding.ASCII.GetString(File.ReadAllBytes(WaitForDownload(1))));
        }

        [Fact]
        public void ASecondPressWhileDownloadingDoesNothing()
        {
            // Both clicks run in one UI-thread call, so the second press lands while the first
            // download runs, as the Downloading... caption confirms.
            _host.Ui(() =>
            {
                ((Button)_host.Excel.MainWindow.RibbonArea.Controls.Find(Ids.FullReport, true).Single()).PerformClick();
                Assert.Equal("Downloading...", _host.Caption(Ids.FullReport));
                ((Button)_host.Excel.MainWindow.RibbonArea.Controls.Find(Ids.SummaryReport, true).Single()).PerformClick();
            });

            WaitForDownload(1);
            // The pause after the first file gives any second download time to appear before
            // checking that only one exists.
            System.Threading.Thread.Sleep(1500);
            Assert.Single(New());
        }

        [Fact]
        public void RisksInExcelCopyAsksFirstThenSavesTheRisksWorkbook()
        {
            _host.ClickLater(Ids.RisksInExcelCopy);
            var warning = _host.WaitForForm("BellaTro");
            // The warning must come before anything is saved, and OK lets the export go on.
            _host.Press(warning, "OkButton");

            var saved = WaitForDownload(1);
            Assert.Equal(Path.Combine(MyDocuments, "Risks_Quarterly.xlsx"), saved);
            // A1 holds the title; after the first two used rows, each row is a risk read as column
            // 2 plus column 4, matching the B1 and B2 formulas built in the constructor.
            var risks = new XLWorkbook(saved).Worksheet("Risks");
            Assert.Equal("Risks in Quarterly.xlsx", risks.Cell(1, 1).GetString());
            Assert.Equal(new[] { "B1 Hard-coded number in formula", "B2 Reference to another sheet" },
                risks.RowsUsed().Skip(2).Select(r => r.Cell(2).GetString() + " " + r.Cell(4).GetString()));
        }

        [Fact]
        public void CancellingTheWarningEndsTheExport()
        {
            _host.ClickLater(Ids.RisksInExcelCopy);
            _host.Answer("BellaTro", DialogResult.Cancel);

            // With nothing to wait on after the cancel, a fixed pause comes before checking for no
            // new file and the restored caption.
            System.Threading.Thread.Sleep(1000);
            Assert.Empty(New());
            Assert.Equal("Risks in Excel Copy", _host.Caption(Ids.RisksInExcelCopy));
        }

        [Fact]
        public void ASuppressedWarningNoLongerAsks()
        {
            _host.ClickLater(Ids.RisksInExcelCopy);
            var warning = _host.WaitForForm("BellaTro");
            // Ticking the suppress box before OK stores the setting, so the second click saves
            // another file without a warning and the registry value ends up true.
            _host.Press(warning, "SuppressThisMessageCheckBox");
            _host.Press(warning, "OkButton");
            WaitForDownload(1);

            _host.ClickLater(Ids.RisksInExcelCopy);

            WaitForDownload(2);
            Assert.True(_host.Ui(() => { using (var settings = new RibbonRegistrySettings()) return settings.SuppressWarningForm; }));
        }

        [Fact]
        public void AServerThatLostTheWorkbookGivesAnErrorAndNoFile()
        {
            // Another server with the same accounts but without the upload.
            using (var other = new Server.BellaTroServer(_host.Server.Accounts, HostFixture.FreePort()))
            {
                // The second server shares the accounts, so the stored sign-in still holds, but it
                // has no upload; choosing it as the custom server makes both requests fail.
                other.Start();
                _host.Ui(() => { using (var settings = new RibbonRegistrySettings()) settings.SaveCustomServer(other.Url); });

                _host.ClickLater(Ids.FullReport);
                Assert.StartsWith("Something went wrong and the PDF could not be created.", _host.WaitForMessage("", "Something"));
                _host.Answer("");
                _host.WaitUntil(() => _host.Caption(Ids.FullReport) == "Full Report", 20, "the button to come back");

                // The warning is suppressed so the export goes straight to the server and its
                // error message.
                _host.Ui(() => { using (var settings = new RibbonRegistrySettings()) settings.SuppressWarningForm = true; });
                _host.ClickLater(Ids.RisksInExcelCopy);
                Assert.Equal("Unexpected response from the server. Please try again.", _host.WaitForMessage("", "Unexpected"));
                _host.Answer("");
                Assert.Empty(New());
            }
        }

        [Fact]
        public void TheReportFileNameIsReducedToABareName()
        {
            // GetLocalFileName is private and static, so it is reached through reflection and
            // called with a null target.
            var name = typeof(PdfReportFetcher).GetMethod("GetLocalFileName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);

            // The leading and trailing spaces, the quotes and the reports/ part are dropped and Q1
            // gains .pdf, while Q1.PDF keeps its extension; null, and a name ending in a slash,
            // give null.
            Assert.Equal("Q1.pdf", name.Invoke(null, new object[] { " \"reports/Q1\" " }));
            Assert.Equal("Q1.PDF", name.Invoke(null, new object[] { "Q1.PDF" }));
            Assert.Null(name.Invoke(null, new object[] { null }));
            Assert.Null(name.Invoke(null, new object[] { "\"dir/\"" }));
        }
    }
}
