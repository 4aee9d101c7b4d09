/*
 * Holds the ribbon controls' ids as string constants, so code can refer to each control by one
 * name. It also groups eight of the button ids into one array.
 */
namespace BellaTro.Ribbon.Tests.Support
{
    /// <summary>The ribbon controls' ids, as the add-in's designer sets them.</summary>
    public static class Ids
    {
        public const string AnalyzeNow = "BellaTroAnalyzeNowButton";
        public const string DataModel = "BellaTroVisualizeDataModelButton";
        public const string FormulaBreakdown = "BellaTroFormulaBreakdownButton";
        public const string RiskOverview = "BellaTroRiskOverviewButton";
        public const string Vba = "BellaTroVbaButton";
        public const string RisksInExcelCopy = "BellaTroRisksInExcelCopyButton";
        public const string FullReport = "BellaTroFullReportButton";
        public const string SummaryReport = "BellaTroSummaryReportButton";
        public const string Settings = "BellaTroSettingsButton";
        public const string BuyingOptions = "BellaTroUnlockProVersionButton";
        public const string Help = "BellaTroHelpButton";
        public const string Highlighter = "BellaTroHighlighterButton";
        public const string Unhide = "BellaTroUnhideEverythingButton";
        public const string SheetManager = "BellaTroSheetManagerButton";
        /// <summary>
        /// Unlike its neighbours, this id does not follow the BellaTro…Button pattern, so it must
        /// be kept exactly as written.
        /// </summary>
        public const string ProtectionManager = "adxRibbonButton_2bebf71bd832412eb567ed5abd448cc0";
        public const string LastAnalysisDate = "LastAnalysisDate";
        public const string ReanalyzeToRefresh = "ReanalyzeToRefresh";

        /// <summary>
        /// Holds eight ids, DataModel through SummaryReport, then BuyingOptions, skipping Settings.
        /// AnalyzeNow, Help, Highlighter, Unhide, SheetManager, ProtectionManager, LastAnalysisDate
        /// and ReanalyzeToRefresh are left out.
        /// </summary>
        public static readonly string[] ResultButtons =
            { DataModel, FormulaBreakdown, RiskOverview, Vba, RisksInExcelCopy, FullReport, SummaryReport, BuyingOptions };
    }
}
