/*
 * Checks the highlighter's conditional formats on a workbook that every test opens afresh, because
 * xUnit builds a new instance for each test. Calc holds values, simple formulas, SUM and VLOOKUP,
 * a reference to Other, text, a date, a constant formula and a custom number format. Tests set
 * options in the highlighter pane, tick IsEnabledCheckBox and wait until it is idle. They then
 * read the formats back by saving a copy and opening it with ClosedXML, matching rules by their
 * condition formulas from HighlighterConfigData. Most tests end with Off, so the next test in the
 * shared "Host" collection starts with the highlighter off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BellaTro.Ribbon.Highlighter;
using BellaTro.Ribbon.Tests.Support;
using ClosedXML.Excel;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace BellaTro.Ribbon.Tests
{
    [Collection("Host")]
    public class HighlighterTests
    {
        private readonly HostFixture _host;
        private readonly Excel.Workbook _workbook;

        public HighlighterTests(HostFixture host)
        {
            _host = host;
            _host.CloseAll();
            // Rows of Calc: A1:A3 hold 1, 2 and 3 with B1:B3 doubling them. A4 sums A1:A3 and B4
            // looks up 2 in A1:B3. A5 reads Other!A1 and B5 reads A1. Row 6 holds text and a date,
            // and row 7 holds the formula 1+1 and 7.5 shown as "0.0".
            _workbook = _host.Open("highlight.xlsx", wb =>
            {
                var sheet = wb.AddWorksheet("Calc");
                for (int r = 1; r <= 3; r++)
                {
                    sheet.Cell(r, 1).Value = r;
                    sheet.Cell(r, 2).FormulaA1 = $"A{r}*2";
                }
                // B3 is overwritten, so only B1:B2 share one relative formula and B3 breaks that
                // block, as the consistent-formulas test expects.
                sheet.Cell(3, 2).FormulaA1 = "A3+100";
                sheet.Cell(4, 1).FormulaA1 = "SUM(A1:A3)";
                sheet.Cell(4, 2).FormulaA1 = "VLOOKUP(2,A1:B3,2,FALSE)";
                sheet.Cell(5, 1).FormulaA1 = "Other!A1";
                sheet.Cell(5, 2).FormulaA1 = "A1";
                sheet.Cell(6, 1).Value = "text";
                sheet.Cell(6, 2).Value = new DateTime(2026, 1, 2);
                sheet.Cell(7, 1).FormulaA1 = "1+1";
                sheet.Cell(7, 2).Value = 7.5;
                sheet.Cell(7, 2).Style.NumberFormat.Format = "0.0";
                // Other!A1 gives A5 a number, 9, and gives FormulaScope a reference to another
                // sheet.
                wb.AddWorksheet("Other").Cell(1, 1).Value = 9;
            });
        }

        private Form Pane() => _host.Ui(() => _host.Module.HighlighterTaskPane);

        /// <summary>Opens the pane, ticks the options and waits for the highlighter to finish.</summary>
        private void SwitchOn(Action<Form> options)
        {
            // The ribbon button is clicked only when the pane is hidden, since a click on a shown
            // pane would toggle it again.
            if (!_host.Ui(() => _host.Module.HighlighterTaskPane.Visible)) _host.Click(Ids.Highlighter);
            var pane = Pane();
            // The options are set before the highlighter is enabled, so its first run already uses
            // them.
            _host.Ui(() => options(pane));
            _host.Ui(() => _host.Find<CheckBox>(pane, "IsEnabledCheckBox").Checked = true);
            WaitForHighlighter();
        }

        /// <summary>Waits until no run is going or pending (a change during a run restarts it).</summary>
        private void WaitForHighlighter()
        {
            // Idle needs no run going, none pending, and the status bar back at "Ready".
            bool Idle() => _host.Ui(() => !_host.Module.HighlighterIsCalculating && !_host.Module.HighlighterShouldRefresh && (string)_host.Excel.StatusBar == "Ready");
            // Idle is checked three times with 150 ms pauses in between; Sleep returns true only
            // so it can sit in the && chain. A change that restarts a run between two checks is
            // therefore not taken for the end. A first false check skips the pauses and WaitUntil
            // tries again.
            _host.WaitUntil(() => Idle() && Sleep() && Idle() && Sleep() && Idle(), 30, "the highlighter");
        }

        private static bool Sleep()
        {
            System.Threading.Thread.Sleep(150);
            return true;
        }

        /// <summary>
        /// Tick and Untick touch the pane's controls, so they are only called on Excel's thread,
        /// inside a Ui call.
        /// </summary>
        private void Tick(Form pane, string name) => _host.Find<CheckBox>(pane, name).Checked = true;

        private void Untick(Form pane, string name) => _host.Find<CheckBox>(pane, name).Checked = false;

        /// <summary>The highlighter's formats as the saved .xlsx holds them.</summary>
        private List<IXLConditionalFormat> Saved(Excel.Workbook workbook = null)
        {
            // A fresh GUID name keeps each copy apart. SaveCopyAs leaves the open workbook's path
            // and saved state as they were.
            var path = Path.Combine(_host.Home, Guid.NewGuid() + ".xlsx");
            _host.Ui(() => (workbook ?? _workbook).SaveCopyAs(path));
            // Reading the bytes into a MemoryStream keeps ClosedXML from holding the file. Only
            // Calc's formats are returned.
            return new XLWorkbook(new MemoryStream(File.ReadAllBytes(path))).Worksheet("Calc").ConditionalFormats.ToList();
        }

        /// <summary>
        /// A rule is matched by its first value against the condition formula without the leading
        /// "=", which the saved rule does not keep. Single throws when zero or several rules match.
        /// The optional range picks one rule among several that share a formula, such as the
        /// "Always Active" borders.
        /// </summary>
        private static IXLConditionalFormat Format(List<IXLConditionalFormat> formats, string formula, string range = null) =>
            formats.Single(f => f.Values[1].Value == formula.TrimStart('=') && (range == null || Ranges(f).Contains(range)));

        /// <summary>The format's ranges as A1 addresses ("B2", "A1:B3").</summary>
        private static List<string> Ranges(IXLConditionalFormat format) => format.Ranges
            .Select(r => r.RangeAddress.FirstAddress.Equals(r.RangeAddress.LastAddress) ? r.RangeAddress.FirstAddress.ToString() : r.RangeAddress.ToString()).ToList();

        /// <summary>
        /// Both sides become 8-digit ARGB hex strings, so Yellow compares as "FFFFFF00".
        /// </summary>
        private static string Color(System.Drawing.Color color) => XLColor.FromColor(color).Color.ToArgb().ToString("X8");

        private void Off()
        {
            var pane = Pane();
            // Unticking first and waiting lets the highlighter remove its formats before the pane
            // is toggled away.
            _host.Ui(() => _host.Find<CheckBox>(pane, "IsEnabledCheckBox").Checked = false);
            WaitForHighlighter();
            _host.Click(Ids.Highlighter);
        }

        [Fact]
        public void FormulasAreColouredAndSwitchingOffRemovesOnlyTheHighlightersFormats()
        {
            _host.Ui(() =>
            {
                // The user's own rule on A1 has to survive both the highlighter's run and its
                // removal.
                var own = (Excel.FormatCondition)((Excel.Worksheet)_workbook.ActiveSheet).Range["A1"].FormatConditions.Add(Excel.XlFormatConditionType.xlExpression, null, "=A1>100", null, null, null, null, null);
            });
            // The gridline setting is remembered so switching off can be checked against it.
            var gridlines = _host.Ui(() => _host.Excel.ActiveWindow.DisplayGridlines);

            SwitchOn(pane => Tick(pane, "FormulasCheckBox"));

            var formats = Saved();
            var formulas = Format(formats, HighlighterConfigData.Conditions["Formulas Default"]);
            Assert.Equal(Color(System.Drawing.Color.Yellow), formulas.Style.Fill.BackgroundColor.Color.ToArgb().ToString("X8"));
            // StopIfTrue keeps lower rules from applying to a cell this rule already colours.
            Assert.True(formulas.StopIfTrue);
            Assert.Contains(formats, f => f.Values[1].Value == HighlighterConfigData.Conditions["Formulas SingleReferences"].TrimStart('='));
            Assert.Contains(formats, f => f.Values[1].Value == "A1>100");
            // The always-true rule has no fill (a palette index, not an RGB colour) and is complete.
            var activate = Format(formats, HighlighterConfigData.Conditions["Activate"]);
            Assert.Equal(XLFillPatternValues.None, activate.Style.Fill.PatternType);
            Assert.True(activate.StopIfTrue);
            // While the highlighter is on, gridlines are shown whatever they were before.
            Assert.True(_host.Ui(() => _host.Excel.ActiveWindow.DisplayGridlines));

            Off();

            // After Off only the user's rule is left, and the gridlines are back as they were.
            Assert.Equal(new[] { "A1>100" }, Saved().Select(f => f.Values[1].Value));
            Assert.Equal(gridlines, _host.Ui(() => _host.Excel.ActiveWindow.DisplayGridlines));
        }

        [Fact]
        public void FunctionTypeColoursTheChosenFunctionsAndBordersWhatTheyReferTo()
        {
            SwitchOn(pane =>
            {
                Untick(pane, "FormulasCheckBox");
                Tick(pane, "FunctionTypeCheckBox");
                // The category is chosen by its display text, as the combo box lists it.
                _host.Find<ComboBox>(pane, "FunctionTypeComboBox").SelectedItem = "Lookup, vlookup, hlookup";
            });

            var formats = Saved();
            var vlookup = Format(formats, HighlighterConfigData.Conditions["FunctionType Lookup Vlookup"]);
            Assert.Equal(Color(HighlighterConfigData.Colors["FunctionType Lookup Vlookup"]), vlookup.Style.Fill.BackgroundColor.Color.ToArgb().ToString("X8"));
            // B4's VLOOKUP reads A1:B3, so that range carries an "Always Active" rule with thin
            // borders in RGB 139, 177, 201.
            var border = Format(formats, HighlighterConfigData.Conditions["Always Active"], "A1:B3");
            Assert.Equal(XLBorderStyleValues.Thin, border.Style.Border.LeftBorder);
            Assert.Equal(Color(System.Drawing.Color.FromArgb(139, 177, 201)), border.Style.Border.TopBorderColor.Color.ToArgb().ToString("X8"));
            // With FormulasCheckBox unticked, the plain formula colouring must not be added.
            Assert.DoesNotContain(formats, f => f.Values[1].Value == HighlighterConfigData.Conditions["Formulas Default"].TrimStart('='));

            // A run cancelled while its function formats go in takes them out again.
            _host.Ui(() =>
            {
                // The calculator is built on the current sheet's own highlighter state, the same
                // one a normal run uses.
                var manager = _host.Module.SessionManager.GetOrCreateWorksheetState(_host.Module.SessionManager.CurrentWorksheet).Highlighter;
                // The cancel flag is raised before AddConditionalFormats runs and cleared in
                // finally, so a throw cannot leave later runs cancelled.
                _host.Module.HighlighterShouldCancel = true;
                try
                {
                    new BellaTro.Ribbon.Highlighter.Calculators.FunctionTypeCalculator(manager).AddConditionalFormats();
                }
                finally
                {
                    _host.Module.HighlighterShouldCancel = false;
                }
            });
            // After the cancelled call the VLOOKUP rule is absent from the saved copy.
            Assert.DoesNotContain(Saved(), f => f.Values[1].Value == HighlighterConfigData.Conditions["FunctionType Lookup Vlookup"].TrimStart('='));
            Off();
        }

        private void Category(string selection)
        {
            var pane = Pane();
            // Changing the category while the highlighter is on starts a new run, which the wait
            // lets finish.
            _host.Ui(() => _host.Find<ComboBox>(pane, "FunctionTypeComboBox").SelectedItem = selection);
            WaitForHighlighter();
        }

        [Fact]
        public void IfAndIndexBorderTheCellsTheyReferTo()
        {
            _host.Ui(() =>
            {
                var sheet = (Excel.Worksheet)_workbook.ActiveSheet;
                // Interop's Formula takes the leading "=", unlike ClosedXML's FormulaA1 above.
                sheet.Range["C1"].Formula = "=IF(A2>1,\"big\",\"small\")";
                sheet.Range["C2"].Formula = "=INDEX(A1:A3,2)";
            });
            SwitchOn(pane =>
            {
                Untick(pane, "FormulasCheckBox");
                Tick(pane, "FunctionTypeCheckBox");
                _host.Find<ComboBox>(pane, "FunctionTypeComboBox").SelectedItem = "If, sumif, countif";
            });

            // C1's IF tests A2, so under the condition category A2 alone gets a bordered "Always
            // Active" rule.
            Assert.Equal(XLBorderStyleValues.Thin, Format(Saved(), HighlighterConfigData.Conditions["Always Active"], "A2").Style.Border.LeftBorder);
            Category("Lookup, vlookup, hlookup");
            // Under the lookup category C2's INDEX reads A1:A3, which is bordered. The range
            // argument separates that rule from the one on A1:B3 for B4's VLOOKUP.
            Assert.Equal(XLBorderStyleValues.Thin, Format(Saved(), HighlighterConfigData.Conditions["Always Active"], "A1:A3").Style.Border.LeftBorder);
            Off();
        }

        [Fact]
        public void TheSpecificFunctionRulesRankAboveTheBroadOnes()
        {
            // The saved .xlsx numbers the rules' priorities in the order it lists them.
            int Priority(List<IXLConditionalFormat> formats, string key) => formats.IndexOf(Format(formats, HighlighterConfigData.Conditions[key]));
            SwitchOn(pane =>
            {
                Untick(pane, "FormulasCheckBox");
                Tick(pane, "FunctionTypeCheckBox");
                _host.Find<ComboBox>(pane, "FunctionTypeComboBox").SelectedItem = "Lookup, vlookup, hlookup";
            });

            var lookup = Saved();
            // A lower index means a higher priority: INDEX/MATCH ranks above HLOOKUP and VLOOKUP
            // above plain LOOKUP.
            Assert.True(Priority(lookup, "FunctionType Lookup IndexMatch") < Priority(lookup, "FunctionType Lookup Hlookup"));
            Assert.True(Priority(lookup, "FunctionType Lookup Vlookup") < Priority(lookup, "FunctionType Lookup Lookup"));
            Category("If, sumif, countif");
            var conditions = Saved();
            // In the condition category SUMIF(S) ranks above IF.
            Assert.True(Priority(conditions, "FunctionType Conditions Sumif(s)") < Priority(conditions, "FunctionType Conditions If"));
            Off();
        }

        [Fact]
        public void FormulaScopeGroupsFormulasByWhatTheyReferTo()
        {
            SwitchOn(pane => { Untick(pane, "FormulasCheckBox"); Tick(pane, "FormulaScopeCheckBox"); });

            var formats = Saved();
            // A5 is the only formula reading another sheet, and A7's 1+1 is the only one with no
            // reference.
            Assert.Equal("A5", Ranges(Format(formats, HighlighterConfigData.Conditions["FormulaScope HasReferenceToWorksheet"])).Single());
            Assert.Equal("A7", Ranges(Format(formats, HighlighterConfigData.Conditions["FormulaScope HasNoReferences"])).Single());
            // B1:B5 and A4 all read cells on Calc and share one rule, listed in that order. The
            // range "A4" picks it out from the bordered rule that shares its formula.
            Assert.Equal(new[] { "B1:B5", "A4" },
                Ranges(Format(formats, HighlighterConfigData.Conditions["FormulaScope HasReferences"], "A4")));
            // A second rule with the same formula borders A1:B3, the cells those formulas read.
            Assert.Contains(formats, f => f.Values[1].Value == HighlighterConfigData.Conditions["FormulaScope HasReferences"].TrimStart('=') && f.Style.Border.LeftBorder == XLBorderStyleValues.Thin && Ranges(f).Contains("A1:B3"));
            Off();
        }

        [Fact]
        public void DataTypeColoursNumbersTextDatesAndCustomFormats()
        {
            _host.Ui(() =>
            {
                // Excel's built-in currency format.
                var currency = ((Excel.Worksheet)_workbook.ActiveSheet).Range["A8"];
                // Formula with "12.5" stores a number in A8, which then gets Excel's built-in
                // currency format.
                currency.Formula = "12.5";
                currency.NumberFormat = "$#,##0.00";
            });
            SwitchOn(pane => { Untick(pane, "FormulasCheckBox"); Tick(pane, "DataTypeCheckBox"); });

            var formats = Saved();
            // A6 is the text cell, B6 the date, and B7's "0.0" is the one custom format.
            Assert.Equal("A6", Ranges(Format(formats, HighlighterConfigData.Conditions["DataType Text"])).Single());
            Assert.Equal("B6", Ranges(Format(formats, HighlighterConfigData.Conditions["DataType Date"])).Single());
            Assert.Equal("B7", Ranges(Format(formats, HighlighterConfigData.Conditions["DataType Custom"])).Single());
            // A5, A7 and the formula cells count as numbers by their results. A8's currency format
            // counts as a number too, so the number rule covers A1:B5 and A7:A8.
            Assert.Equal(new[] { "A1:B5", "A7:A8" }, Ranges(Format(formats, HighlighterConfigData.Conditions["DataType Number"])));
            Off();
        }

        [Fact]
        public void ConsistentFormulasBorderBlocksOfTheSameFormula()
        {
            SwitchOn(pane => { Untick(pane, "FormulasCheckBox"); Tick(pane, "ConsistentFormulasCheckBox"); });

            // Each bordered block has its own rule, and those rules share one formula.
            var borders = Saved().Where(f => f.Values[1].Value == HighlighterConfigData.Conditions["ConsistentFormulas"].TrimStart('=')).ToList();
            // B1:B2 hold the same formula; B3 breaks the block, so B2 has a bottom edge and B1 none.
            var b1 = borders.Single(f => Ranges(f).Contains("B1"));
            var b2 = borders.Single(f => Ranges(f).Contains("B2"));
            // B1 starts the block, so it has a top edge but no bottom edge.
            Assert.Equal(XLBorderStyleValues.Thin, b1.Style.Border.TopBorder);
            Assert.NotEqual(XLBorderStyleValues.Thin, b1.Style.Border.BottomBorder);
            Assert.Equal(XLBorderStyleValues.Thin, b2.Style.Border.BottomBorder);
            Off();
        }

        [Fact]
        public void AReferenceToAnotherWorkbookLeavesConsistentFormulasAndTheOtherResultsWorking()
        {
            var path = Path.Combine(_host.Home, "external.xlsx");
            // B1 and B2 get different formulas, and B2's formula is replaced below.
            using (var built = new XLWorkbook())
            {
                var sheet = built.AddWorksheet("Calc");
                sheet.Cell(1, 1).Value = 2;
                sheet.Cell(1, 2).FormulaA1 = "A1*2";
                sheet.Cell(2, 2).FormulaA1 = "A1*3";
                built.SaveAs(path);
            }
            // ClosedXML cannot write a reference to another workbook; the file gets it as other programs write it.
            using (var document = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(path, true))
                document.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<DocumentFormat.OpenXml.Spreadsheet.CellFormula>().Last().Text = "[Other.xlsx]Sheet1!A1";
            var workbook = _host.Ui(() => _host.Excel.Workbooks.Open(path));
            SwitchOn(pane => { Untick(pane, "FormulasCheckBox"); Tick(pane, "ConsistentFormulasCheckBox"); });
            // The consistent-formulas rule still covers B1:B2 with the external reference in B2.
            Assert.Contains(Saved(workbook), f => f.Values[1].Value == HighlighterConfigData.Conditions["ConsistentFormulas"].TrimStart('=') && Ranges(f).Contains("B1:B2"));

            // A new sheet makes ClosedXML recalculate the workbook, which it cannot parse.
            _host.Ui(() => workbook.Worksheets.Add());
            WaitForHighlighter();
            _host.Ui(() => ((Excel.Worksheet)workbook.Worksheets["Calc"]).Activate());
            WaitForHighlighter();
            _host.Ui(() => Tick(Pane(), "DataTypeCheckBox"));
            WaitForHighlighter();

            // Only A1 and B1 count as numbers; B2 with the external reference is not among them.
            Assert.Equal(new[] { "A1:B1" }, Ranges(Format(Saved(workbook), HighlighterConfigData.Conditions["DataType Number"])));
            Off();
        }

        [Fact]
        public void SavingWithTheHighlighterOnSavesWithoutItsFormatsAndSwitchesItBackOn()
        {
            // Another workbook's close skips no check of this workbook's save.
            var other = _host.Open("closed.xlsx", wb => wb.AddWorksheet("Sheet1"));
            // The other workbook is closed before the highlighter is on, and the save checks that
            // follow still run for this workbook.
            _host.Ui(() => other.Close());
            SwitchOn(pane => Tick(pane, "FormulasCheckBox"));

            _host.Ui(() => _workbook.Save());
            WaitForHighlighter();
            // The save is deferred while the highlighter removes its formats; the flag clears once
            // that save has run.
            _host.WaitUntil(() => !_host.Module.HighlighterShouldSaveWorkbook, 30, "the deferred save");
            WaitForHighlighter();

            // The file on disk has no conditional formats, while a fresh copy of the open workbook
            // shows the highlighter's rule again.
            var saved = new XLWorkbook(new MemoryStream(File.ReadAllBytes(_workbook.FullName))).Worksheet("Calc");
            Assert.Empty(saved.ConditionalFormats);
            Assert.Contains(Saved(), f => f.Values[1].Value == HighlighterConfigData.Conditions["Formulas Default"].TrimStart('='));
            Off();
        }

        [Fact]
        public void ClosingWithTheHighlighterOnClosesTheWorkbookOnceItIsOff()
        {
            SwitchOn(pane => Tick(pane, "FormulasCheckBox"));

            // Close returns false: the workbook does not close at once but once the highlighter is
            // off, and the pane is hidden too.
            Assert.False(_host.Ui(() => _workbook.Close()));

            _host.WaitUntil(() => _host.Ui(() => !_host.Excel.Workbooks.Cast<Excel.Workbook>().Contains(_workbook)), 30, "the workbook to close");
            Assert.False(_host.Ui(() => Pane().Visible));
        }

        [Fact]
        public void ASheetsFirstVisitShowsItsOwnStateInThePane()
        {
            SwitchOn(pane => Tick(pane, "FormulasCheckBox"));

            _host.Ui(() => ((Excel.Worksheet)_workbook.Worksheets["Other"]).Activate());
            // The first visit to Other runs nothing new, so its pane state starts unticked.
            WaitForHighlighter();

            Assert.False(_host.Ui(() => _host.Find<CheckBox>(Pane(), "IsEnabledCheckBox").Checked));
            _host.Ui(() => ((Excel.Worksheet)_workbook.Worksheets["Calc"]).Activate());
            // Back on Calc, the pane shows Calc's ticked state again, with no wait needed.
            Assert.True(_host.Ui(() => _host.Find<CheckBox>(Pane(), "IsEnabledCheckBox").Checked));
            Off();
        }

        [Fact]
        public void LeavingASheetRemovesItsFormatsAndComingBackRestoresThem()
        {
            var formula = HighlighterConfigData.Conditions["Formulas Default"].TrimStart('=');
            SwitchOn(pane => Tick(pane, "FormulasCheckBox"));

            _host.Ui(() => ((Excel.Worksheet)_workbook.Worksheets["Other"]).Activate());
            WaitForHighlighter();
            // Saved reads Calc, so this shows that leaving the sheet removed its rules.
            Assert.DoesNotContain(Saved(), f => f.Values[1].Value == formula);

            _host.Ui(() => ((Excel.Worksheet)_workbook.Worksheets["Calc"]).Activate());
            WaitForHighlighter();
            // Coming back restores the same rule on Calc.
            Assert.Contains(Saved(), f => f.Values[1].Value == formula);
            Off();
        }

        [Fact]
        public void AProtectedSheetIsUnprotectedWhenTheUserAgrees()
        {
            var sheet = _host.Ui(() => (Excel.Worksheet)_workbook.ActiveSheet);
            _host.Ui(() => sheet.Protect());
            _host.Click(Ids.Highlighter);
            var pane = Pane();

            // Later ticks the box without waiting, because ticking it opens a protection message
            // that would block a Ui call.
            _host.Later(() => _host.Find<CheckBox>(pane, "IsEnabledCheckBox").Checked = true);
            // The message is awaited by its title and the start of its text, then answered Yes.
            _host.WaitForMessage("Sheet is protected", "To enabled or disable the highlighter");
            _host.Answer("Sheet is protected", DialogResult.Yes);
            WaitForHighlighter();

            // After the Yes, the sheet is unprotected and the formula rules are in place.
            Assert.False(_host.Ui(() => sheet.ProtectContents));
            Assert.Contains(Saved(), f => f.Values[1].Value == HighlighterConfigData.Conditions["Formulas Default"].TrimStart('='));
            Off();
        }

        [Fact]
        public void ReferenceFinderFindsWhatOperatorsFunctionGroupsAndNestedCallsReferTo()
        {
            _host.Ui(() =>
            {
                // The finder runs on Calc with the given formula and the category's search
                // definitions. Its Result maps each operator or function group to ranges, given
                // here as distinct absolute addresses.
                Dictionary<string, List<string>> Find(string formula, string category)
                {
                    var finder = new ReferenceFinder((Excel.Worksheet)_workbook.ActiveSheet) { Formula = formula };
                    finder.Find(HighlighterConfigData.CellReferenceSearchDefinitions[category]);
                    return finder.Result.ToDictionary(x => x.Key, x => x.Value.Select(r => r.Address[Type.Missing]).Distinct().ToList());
                }

                var infix = Find("=A1+B1-C1", "Summation");
                // For "=A1+B1-C1", "-" lists all three cells and "+" only the two before the
                // minus.
                Assert.Equal(new[] { "$A$1", "$B$1", "$C$1" }, infix["-"]);
                Assert.Equal(new[] { "$A$1", "$B$1" }, infix["+"]);
                // MAX's range inside SUM's arguments is counted under "Sum" together with A1.
                Assert.Equal(new[] { "$A$1", "$B$1:$B$2" }, Find("=SUM(A1,MAX(B1:B2))", "Summation")["Sum"]);
                // A call in a later argument of another function is found too.
                Assert.Equal(new[] { "$B$1:$B$2" }, Find("=MAX(A1,SUM(B1:B2))", "Summation")["Sum"]);
                var group = Find("=SUMIFS(C1:C3,B1:B3,1)", "Conditions");
                // Both ranges of SUMIFS fall under "Sumif(s)", the literal 1 adds none, and no
                // other group is found.
                Assert.Equal(new[] { "$C$1:$C$3", "$B$1:$B$3" }, group["Sumif(s)"]);
                Assert.Single(group);

                // An unclosed parenthesis leaves the result empty instead of throwing.
                var unparsable = new ReferenceFinder((Excel.Worksheet)_workbook.ActiveSheet) { Formula = "=SUM(A1" };
                unparsable.Find(HighlighterConfigData.CellReferenceSearchDefinitions["Summation"]);
                Assert.Empty(unparsable.Result);
            });
        }

        [Fact]
        public void ConditionFormulasUseSemicolonsWhereTheCommaIsTheDecimalSeparator()
        {
            // Reading Conditions first sets up HighlighterConfigData's static data while the
            // separators are still the system's.
            Assert.NotNull(HighlighterConfigData.Conditions);
            // LocalizeFormulas is private and static, so it is reached through reflection.
            var localize = typeof(HighlighterConfigData).GetMethod("LocalizeFormulas", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            var conditions = new Dictionary<string, string> { { "x", "=IF(TRUE, TRUE, \"x\")" } };
            var app = _host.Excel;
            try
            {
                // Excel applies DecimalSeparator only when UseSystemSeparators is off. With a
                // decimal comma the argument commas become semicolons and the spaces after them
                // stay.
                _host.Ui(() => { app.UseSystemSeparators = false; app.DecimalSeparator = ","; });
                Assert.Equal("=IF(TRUE; TRUE; \"x\")", ((Dictionary<string, string>)localize.Invoke(null, new object[] { conditions }))["x"]);
                _host.Ui(() => app.DecimalSeparator = ".");
                // With a decimal point the method returns the very same dictionary it got.
                Assert.Same(conditions, localize.Invoke(null, new object[] { conditions }));
            }
            finally
            {
                // System separators are switched back on even when an assertion fails, so later
                // tests see Excel's usual separators.
                _host.Ui(() => app.UseSystemSeparators = true);
            }
        }
    }
}
