/*
 * Report kinds, each tagged with a digit string as its Description.
 */
using System.ComponentModel;

namespace BellaTro.Ribbon.ButtonFunctions
{
    enum PdfReportMode
    {
        [Description("0")] SummaryReport,
        [Description("1")] ValidationReport,
        [Description("2")] DetailedValidationReport
    }
}
