/*
 * Kinds of PDF report, each carrying a numeric code as its Description string.
 */
using System.ComponentModel;

namespace BellaTro.Ribbon.Reports
{
    internal enum PdfReportMode
    {
        [Description("0")]
        SummaryReport,

        [Description("1")]
        ValidationReport,

        [Description("2")]
        DetailedValidationReport
    }
}
