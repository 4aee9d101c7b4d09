// Part of the server stand-in: an uploaded workbook and its analysis, which reads it with
// ClosedXML (Queued, then Processing, then Analyzed, or Failed when it cannot be read).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ClosedXML.Excel;

namespace BellaTro.Server
{
    public class UploadedWorkbook
    {
        public UploadedWorkbook(string id, string fileName, string path)
        {
            Id = id;
            FileName = fileName;
            Path = path;
        }

        public string Id { get; }
        public string FileName { get; }
        public string Path { get; }
        public string Title => System.IO.Path.GetFileNameWithoutExtension(FileName);
        public DateTime Uploaded { get; } = DateTime.UtcNow;

        /// <summary>The server's status codes: 5 Queued, 6 Processing, 1 Analyzed, 2 Failed.</summary>
        public int Status { get; private set; } = 5;
        public string FailedReason { get; private set; }

        public void Analyze(TimeSpan step)
        {
            Thread.Sleep(step);
            Status = 6;
            Thread.Sleep(step);
            try
            {
                using (new XLWorkbook(Path)) { }
                Status = 1;
            }
            catch (Exception e)
            {
                FailedReason = "The workbook could not be read: " + e.Message;
                Status = 2;
            }
        }

        public XLWorkbook Open() => new XLWorkbook(Path);

        /// <summary>(sheet, address, formula) of every formula cell, sheet by sheet.</summary>
        public List<Tuple<string, string, string>> FormulaCells()
        {
            using (var workbook = Open())
            {
                return workbook.Worksheets.SelectMany(s => s.CellsUsed(c => c.HasFormula)
                    .Select(c => Tuple.Create(s.Name, c.Address.ToString(), c.FormulaA1))).ToList();
            }
        }
    }
}
