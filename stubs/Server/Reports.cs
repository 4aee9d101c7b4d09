// Part of the server stand-in: the PDF report and the risks workbook, built from the uploaded
// workbook with PDFsharp and ClosedXML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace BellaTro.Server
{
    internal static class Reports
    {
        private static readonly string[] Modes = { "Summary report", "Validation report", "Full report" };

        static Reports()
        {
            GlobalFontSettings.FontResolver = new SystemFont();
        }

        /// <summary>Per sheet: its cells, formulas and risks; the full report also lists the risks.</summary>
        public static byte[] Pdf(UploadedWorkbook uploaded, string reportMode)
        {
            int mode = int.TryParse(reportMode, out var m) && m >= 0 && m < Modes.Length ? m : 0;
            var lines = new List<string> { uploaded.FileName, Modes[mode], "" };
            var risks = Risks(uploaded);
            using (var workbook = uploaded.Open())
            {
                foreach (var sheet in workbook.Worksheets)
                {
                    var sheetRisks = risks.Where(r => r[0] == sheet.Name).ToList();
                    lines.Add($"Sheet {sheet.Name}: {sheet.CellsUsed().Count()} cells, {sheet.CellsUsed(c => c.HasFormula).Count()} formulas, {sheetRisks.Count} risks");
                    if (mode == 2) lines.AddRange(sheetRisks.Select(r => $"    {r[1]}: {r[3]} ({r[2]})"));
                }
            }
            var document = new PdfDocument();
            document.Info.Title = uploaded.Title + " - " + Modes[mode];
            var font = new XFont("Sans", 10);
            for (int start = 0; start < lines.Count; start += 60)
            {
                using (var graphics = XGraphics.FromPdfPage(document.AddPage()))
                {
                    for (int i = start; i < Math.Min(lines.Count, start + 60); i++)
                        graphics.DrawString(lines[i], font, XBrushes.Black, new XPoint(40, 50 + 12 * (i - start)));
                }
            }
            using (var stream = new MemoryStream())
            {
                document.Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>A workbook with one row per risk found in the uploaded workbook.</summary>
        public static byte[] RisksWorkbook(UploadedWorkbook uploaded)
        {
            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.AddWorksheet("Risks");
                sheet.Cell(1, 1).Value = "Risks in " + uploaded.FileName;
                var header = new[] { "Sheet", "Cell", "Formula", "Risk" };
                for (int c = 0; c < header.Length; c++) sheet.Cell(3, c + 1).Value = header[c];
                int row = 4;
                foreach (var risk in Risks(uploaded))
                {
                    for (int c = 0; c < risk.Length; c++) sheet.Cell(row, c + 1).SetValue(risk[c]);
                    row++;
                }
                using (var stream = new MemoryStream())
                {
                    workbook.SaveAs(stream);
                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// What the stand-in can tell from a formula alone: references to other workbooks or sheets,
        /// and numbers typed into the formula.
        /// </summary>
        private static List<string[]> Risks(UploadedWorkbook uploaded) => uploaded.FormulaCells()
            .Select(c => new[] { c.Item1, c.Item2, "=" + c.Item3,
                c.Item3.Contains("[") ? "Reference to another workbook"
                : c.Item3.Contains("!") ? "Reference to another sheet"
                : Regex.IsMatch(Regex.Replace(c.Item3, "\"[^\"]*\"|\\$?[A-Za-z]{1,3}\\$?\\d+", ""), @"(?<![\w.])\d") ? "Hard-coded number in formula"
                : null })
            .Where(r => r[3] != null)
            .ToList();

        /// <summary>PDFsharp needs a font file on Linux: the system's DejaVu Sans, or else any TrueType font.</summary>
        private class SystemFont : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) => new FontResolverInfo("Sans");

            public byte[] GetFont(string faceName) => File.ReadAllBytes(Directory
                .EnumerateFiles("/usr/share/fonts", "*.ttf", SearchOption.AllDirectories)
                .OrderBy(f => Path.GetFileName(f) == "DejaVuSans.ttf" ? 0 : 1)
                .First());
        }
    }
}
