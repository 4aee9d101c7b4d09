namespace BellaTro.Ribbon
{
    partial class AddinModule
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region AddinExpress Add-in Module Infrastructure
        /// <summary>
        /// AddinExpress Container 
        /// </summary>
        public override System.ComponentModel.IContainer GetContainer()
        {
            if (components == null)
            {
                components = new System.ComponentModel.Container();
            }
            return components;
        }
        /// <summary> 
        /// For internal use by Add-in Express models
        /// </summary>
        [System.Runtime.InteropServices.ComRegisterFunction()]
        public static void AddinRegister(System.Type t)
        {
            AddinExpress.MSO.ADXAddinModule.ADXRegister(t);
        }
        /// <summary> 
        /// For internal use by Add-in Express models
        /// </summary>
        [System.Runtime.InteropServices.ComUnregisterFunction()]
        public static void AddinUnregister(System.Type t)
        {
            AddinExpress.MSO.ADXAddinModule.ADXUnregister(t);
        }
        /// <summary> 
        /// Used internally, don't edit the source code. 
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if(disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            AddinExpress.MSO.ADXRibbonLabel adxRibbonLabel1 = new AddinExpress.MSO.ADXRibbonLabel(this.components);
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
            this.BellaTroRibbon = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.AnalyzerGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.AnalyzeNowButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.IconImageList = new System.Windows.Forms.ImageList(this.components);
            this.VisualizeStructureGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.VisualizeDataModelButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.FormulaBreakdownButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.RiskManagementGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.RiskOverviewButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.VbaButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.RisksInExcelCopyButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.PdfReportingGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.FullReportButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.SummaryReportButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.MyBellaTroGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.SettingsButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.UnlockProVersionButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.HelpButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.CellsAndFormulasGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.HighlighterButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.UnhideEverythingButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.SheetManagerButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ProtectionManager = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.LastAnalysisDateSection = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.LastAnalysisDate = new AddinExpress.MSO.ADXRibbonLabel(this.components);
            this.ReanalyzeToRefresh = new AddinExpress.MSO.ADXRibbonLabel(this.components);
            this.BellaTroTaskPanesManager = new AddinExpress.XL.ADXExcelTaskPanesManager(this.components);
            this.BrowserTaskPaneCollectionItem = new AddinExpress.XL.ADXExcelTaskPanesCollectionItem(this.components);
            this.HighlighterTaskPaneCollectionItem = new AddinExpress.XL.ADXExcelTaskPanesCollectionItem(this.components);
            this.SheetManagerTaskPaneCollectionItem = new AddinExpress.XL.ADXExcelTaskPanesCollectionItem(this.components);
            this.ProtectionManagerTaskPaneCollectionItem = new AddinExpress.XL.ADXExcelTaskPanesCollectionItem(this.components);
            this.LoadingImageList = new System.Windows.Forms.ImageList(this.components);
            this.adxKeyboardShortcutSelectSheet = new AddinExpress.MSO.ADXKeyboardShortcut(this.components);
            // 
            // adxRibbonLabel1
            // 
            adxRibbonLabel1.Caption = "Last analysis:";
            adxRibbonLabel1.Id = "LastAnalysisHeader";
            adxRibbonLabel1.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // BellaTroRibbon
            // 
            this.BellaTroRibbon.Caption = "BellaTro";
            this.BellaTroRibbon.Controls.Add(this.AnalyzerGroup);
            this.BellaTroRibbon.Controls.Add(this.VisualizeStructureGroup);
            this.BellaTroRibbon.Controls.Add(this.RiskManagementGroup);
            this.BellaTroRibbon.Controls.Add(this.PdfReportingGroup);
            this.BellaTroRibbon.Controls.Add(this.MyBellaTroGroup);
            this.BellaTroRibbon.Controls.Add(this.CellsAndFormulasGroup);
            this.BellaTroRibbon.Controls.Add(this.LastAnalysisDateSection);
            this.BellaTroRibbon.Id = "BellaTroRibbon";
            this.BellaTroRibbon.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // AnalyzerGroup
            // 
            this.AnalyzerGroup.Caption = "Analyzer";
            this.AnalyzerGroup.Controls.Add(this.AnalyzeNowButton);
            this.AnalyzerGroup.Id = "BellaTroAnalyzerGroup";
            this.AnalyzerGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.AnalyzerGroup.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // AnalyzeNowButton
            // 
            this.AnalyzeNowButton.Caption = "Analyze Now";
            this.AnalyzeNowButton.Id = "BellaTroAnalyzeNowButton";
            this.AnalyzeNowButton.Image = 4;
            this.AnalyzeNowButton.ImageList = this.IconImageList;
            this.AnalyzeNowButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.AnalyzeNowButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.AnalyzeNowButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.AnalyzeNowButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AnalyzeNowButton_OnClick);
            // 
            // IconImageList
            // 
            this.IconImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("IconImageList.ImageStream")));
            this.IconImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.IconImageList.Images.SetKeyName(0, "RALBEVEL-iconen-ribbon-01.png");
            this.IconImageList.Images.SetKeyName(1, "RALBEVEL-iconen-ribbon-02.png");
            this.IconImageList.Images.SetKeyName(2, "RALBEVEL-iconen-ribbon-03.png");
            this.IconImageList.Images.SetKeyName(3, "RALBEVEL-iconen-ribbon-04.png");
            this.IconImageList.Images.SetKeyName(4, "RALBEVEL-iconen-ribbon-05.png");
            this.IconImageList.Images.SetKeyName(5, "RALBEVEL-iconen-ribbon-06.png");
            this.IconImageList.Images.SetKeyName(6, "RALBEVEL-iconen-ribbon-07.png");
            this.IconImageList.Images.SetKeyName(7, "RALBEVEL-iconen-ribbon-08.png");
            this.IconImageList.Images.SetKeyName(8, "RALBEVEL-iconen-ribbon-09.png");
            this.IconImageList.Images.SetKeyName(9, "RALBEVEL-iconen-ribbon-10.png");
            this.IconImageList.Images.SetKeyName(10, "RALBEVEL-iconen-ribbon-11.png");
            this.IconImageList.Images.SetKeyName(11, "RALBEVEL-iconen-ribbon-12.png");
            this.IconImageList.Images.SetKeyName(12, "RALBEVEL-iconen-ribbon-13.png");
            this.IconImageList.Images.SetKeyName(13, "RALBEVEL-iconen-ribbon-14.png");
            this.IconImageList.Images.SetKeyName(14, "RALBEVEL-iconen-ribbon-15.png");
            this.IconImageList.Images.SetKeyName(15, "RALBEVEL-iconen-ribbon-16.png");
            this.IconImageList.Images.SetKeyName(16, "RALBEVEL-iconen-ribbon-17.png");
            this.IconImageList.Images.SetKeyName(17, "RALBEVEL-iconen-ribbon-18.png");
            // 
            // VisualizeStructureGroup
            // 
            this.VisualizeStructureGroup.Caption = "Visualize Structure";
            this.VisualizeStructureGroup.Controls.Add(this.VisualizeDataModelButton);
            this.VisualizeStructureGroup.Controls.Add(this.FormulaBreakdownButton);
            this.VisualizeStructureGroup.Id = "BellaTroVisualizeStructureGroup";
            this.VisualizeStructureGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.VisualizeStructureGroup.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // VisualizeDataModelButton
            // 
            this.VisualizeDataModelButton.Caption = "Data Model";
            this.VisualizeDataModelButton.Id = "BellaTroVisualizeDataModelButton";
            this.VisualizeDataModelButton.Image = 0;
            this.VisualizeDataModelButton.ImageList = this.IconImageList;
            this.VisualizeDataModelButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.VisualizeDataModelButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.VisualizeDataModelButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.VisualizeDataModelButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.VisualizeDataModelButton_OnClick);
            // 
            // FormulaBreakdownButton
            // 
            this.FormulaBreakdownButton.Caption = "Formula Breakdown";
            this.FormulaBreakdownButton.Id = "BellaTroFormulaBreakdownButton";
            this.FormulaBreakdownButton.Image = 14;
            this.FormulaBreakdownButton.ImageList = this.IconImageList;
            this.FormulaBreakdownButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.FormulaBreakdownButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.FormulaBreakdownButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.FormulaBreakdownButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.FormulaBreakdownButton_OnClick);
            // 
            // RiskManagementGroup
            // 
            this.RiskManagementGroup.Caption = "Risk Management";
            this.RiskManagementGroup.Controls.Add(this.RiskOverviewButton);
            this.RiskManagementGroup.Controls.Add(this.VbaButton);
            this.RiskManagementGroup.Controls.Add(this.RisksInExcelCopyButton);
            this.RiskManagementGroup.Id = "BellaTroRiskManagementGroup";
            this.RiskManagementGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.RiskManagementGroup.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // RiskOverviewButton
            // 
            this.RiskOverviewButton.Caption = "Risk Overview";
            this.RiskOverviewButton.Id = "BellaTroRiskOverviewButton";
            this.RiskOverviewButton.Image = 5;
            this.RiskOverviewButton.ImageList = this.IconImageList;
            this.RiskOverviewButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.RiskOverviewButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.RiskOverviewButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.RiskOverviewButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RiskOverviewButton_OnClick);
            // 
            // VbaButton
            // 
            this.VbaButton.Caption = "VBA Macros";
            this.VbaButton.Id = "BellaTroVbaButton";
            this.VbaButton.Image = 6;
            this.VbaButton.ImageList = this.IconImageList;
            this.VbaButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.VbaButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.VbaButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.VbaButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.VbaButton_OnClick);
            // 
            // RisksInExcelCopyButton
            // 
            this.RisksInExcelCopyButton.Caption = "Risks in Excel Copy";
            this.RisksInExcelCopyButton.Id = "BellaTroRisksInExcelCopyButton";
            this.RisksInExcelCopyButton.Image = 7;
            this.RisksInExcelCopyButton.ImageList = this.IconImageList;
            this.RisksInExcelCopyButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.RisksInExcelCopyButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.RisksInExcelCopyButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.RisksInExcelCopyButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RisksInExcelCopyButton_OnClick);
            // 
            // PdfReportingGroup
            // 
            this.PdfReportingGroup.Caption = "PDF Reporting";
            this.PdfReportingGroup.Controls.Add(this.FullReportButton);
            this.PdfReportingGroup.Controls.Add(this.SummaryReportButton);
            this.PdfReportingGroup.Id = "BellaTroPdfReportingGroup";
            this.PdfReportingGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.PdfReportingGroup.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // FullReportButton
            // 
            this.FullReportButton.Caption = "Full Report";
            this.FullReportButton.Id = "BellaTroFullReportButton";
            this.FullReportButton.Image = 8;
            this.FullReportButton.ImageList = this.IconImageList;
            this.FullReportButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.FullReportButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.FullReportButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.FullReportButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.FullReportButton_OnClick);
            // 
            // SummaryReportButton
            // 
            this.SummaryReportButton.Caption = "Summary Report";
            this.SummaryReportButton.Id = "BellaTroSummaryReportButton";
            this.SummaryReportButton.Image = 2;
            this.SummaryReportButton.ImageList = this.IconImageList;
            this.SummaryReportButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.SummaryReportButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.SummaryReportButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.SummaryReportButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.SummaryReportButton_OnClick);
            // 
            // MyBellaTroGroup
            // 
            this.MyBellaTroGroup.Caption = "My BellaTro";
            this.MyBellaTroGroup.Controls.Add(this.SettingsButton);
            this.MyBellaTroGroup.Controls.Add(this.UnlockProVersionButton);
            this.MyBellaTroGroup.Controls.Add(this.HelpButton);
            this.MyBellaTroGroup.Id = "BellaTroMyBellaTroGroup";
            this.MyBellaTroGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.MyBellaTroGroup.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // SettingsButton
            // 
            this.SettingsButton.Caption = "Settings";
            this.SettingsButton.Id = "BellaTroSettingsButton";
            this.SettingsButton.Image = 13;
            this.SettingsButton.ImageList = this.IconImageList;
            this.SettingsButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.SettingsButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.SettingsButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.SettingsButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.SettingsButton_OnClick);
            // 
            // UnlockProVersionButton
            // 
            this.UnlockProVersionButton.Caption = "Buying Options";
            this.UnlockProVersionButton.Id = "BellaTroUnlockProVersionButton";
            this.UnlockProVersionButton.Image = 9;
            this.UnlockProVersionButton.ImageList = this.IconImageList;
            this.UnlockProVersionButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.UnlockProVersionButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.UnlockProVersionButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.UnlockProVersionButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.UnlockProVersionButton_OnClick);
            // 
            // HelpButton
            // 
            this.HelpButton.Caption = "Help";
            this.HelpButton.Id = "BellaTroHelpButton";
            this.HelpButton.Image = 12;
            this.HelpButton.ImageList = this.IconImageList;
            this.HelpButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.HelpButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.HelpButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.HelpButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.HelpButton_OnClick);
            // 
            // CellsAndFormulasGroup
            // 
            this.CellsAndFormulasGroup.Caption = "Direct Inspection";
            this.CellsAndFormulasGroup.Controls.Add(this.HighlighterButton);
            this.CellsAndFormulasGroup.Controls.Add(this.UnhideEverythingButton);
            this.CellsAndFormulasGroup.Controls.Add(this.SheetManagerButton);
            this.CellsAndFormulasGroup.Controls.Add(this.ProtectionManager);
            this.CellsAndFormulasGroup.Id = "BellaTroCellsAndFormulasGroup";
            this.CellsAndFormulasGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.CellsAndFormulasGroup.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // HighlighterButton
            // 
            this.HighlighterButton.Caption = "Highlighter";
            this.HighlighterButton.Id = "BellaTroHighlighterButton";
            this.HighlighterButton.Image = 1;
            this.HighlighterButton.ImageList = this.IconImageList;
            this.HighlighterButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.HighlighterButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.HighlighterButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.HighlighterButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.HighlighterButton_OnClick);
            // 
            // UnhideEverythingButton
            // 
            this.UnhideEverythingButton.Caption = "Unhide Everything";
            this.UnhideEverythingButton.Id = "BellaTroUnhideEverythingButton";
            this.UnhideEverythingButton.Image = 10;
            this.UnhideEverythingButton.ImageList = this.IconImageList;
            this.UnhideEverythingButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.UnhideEverythingButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.UnhideEverythingButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.UnhideEverythingButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.UnhideEverythingButton_OnClick);
            // 
            // SheetManagerButton
            // 
            this.SheetManagerButton.Caption = "Sheet Manager";
            this.SheetManagerButton.Id = "BellaTroSheetManagerButton";
            this.SheetManagerButton.Image = 0;
            this.SheetManagerButton.ImageList = this.IconImageList;
            this.SheetManagerButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.SheetManagerButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.SheetManagerButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.SheetManagerButton.Visible = false;
            this.SheetManagerButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.SheetManagerButton_OnClick);
            // 
            // ProtectionManager
            // 
            this.ProtectionManager.Caption = "Protection Manager";
            this.ProtectionManager.Id = "adxRibbonButton_2bebf71bd832412eb567ed5abd448cc0";
            this.ProtectionManager.Image = 15;
            this.ProtectionManager.ImageList = this.IconImageList;
            this.ProtectionManager.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ProtectionManager.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ProtectionManager.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.ProtectionManager.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ProtectionManager_OnClick);
            // 
            // LastAnalysisDateSection
            // 
            this.LastAnalysisDateSection.AutoScale = true;
            this.LastAnalysisDateSection.Caption = "Analysis";
            this.LastAnalysisDateSection.Controls.Add(adxRibbonLabel1);
            this.LastAnalysisDateSection.Controls.Add(this.LastAnalysisDate);
            this.LastAnalysisDateSection.Controls.Add(this.ReanalyzeToRefresh);
            this.LastAnalysisDateSection.Id = "LastAnalysisDateSection";
            this.LastAnalysisDateSection.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.LastAnalysisDateSection.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // LastAnalysisDate
            // 
            this.LastAnalysisDate.Caption = "<not analyzed yet>";
            this.LastAnalysisDate.Id = "LastAnalysisDate";
            this.LastAnalysisDate.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // ReanalyzeToRefresh
            // 
            this.ReanalyzeToRefresh.Caption = " ";
            this.ReanalyzeToRefresh.Id = "ReanalyzeToRefresh";
            this.ReanalyzeToRefresh.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // BellaTroTaskPanesManager
            // 
            this.BellaTroTaskPanesManager.Items.Add(this.BrowserTaskPaneCollectionItem);
            this.BellaTroTaskPanesManager.Items.Add(this.HighlighterTaskPaneCollectionItem);
            this.BellaTroTaskPanesManager.Items.Add(this.SheetManagerTaskPaneCollectionItem);
            this.BellaTroTaskPanesManager.Items.Add(this.ProtectionManagerTaskPaneCollectionItem);
            this.BellaTroTaskPanesManager.SetOwner(this);
            // 
            // BrowserTaskPaneCollectionItem
            // 
            this.BrowserTaskPaneCollectionItem.IsMinimizedStateAllowed = false;
            this.BrowserTaskPaneCollectionItem.Position = AddinExpress.XL.ADXExcelTaskPanePosition.Right;
            this.BrowserTaskPaneCollectionItem.RegionBorder = AddinExpress.XL.ADXRegionBorderStyle.None;
            this.BrowserTaskPaneCollectionItem.Splitter = AddinExpress.XL.ADXExcelSplitter.None;
            this.BrowserTaskPaneCollectionItem.TaskPaneClassName = "BellaTro.Ribbon.BrowserWindow.BrowserTaskPane";
            // 
            // HighlighterTaskPaneCollectionItem
            // 
            this.HighlighterTaskPaneCollectionItem.IsHiddenStateAllowed = false;
            this.HighlighterTaskPaneCollectionItem.IsMinimizedStateAllowed = false;
            this.HighlighterTaskPaneCollectionItem.Position = AddinExpress.XL.ADXExcelTaskPanePosition.Bottom;
            this.HighlighterTaskPaneCollectionItem.Splitter = AddinExpress.XL.ADXExcelSplitter.None;
            this.HighlighterTaskPaneCollectionItem.TaskPaneClassName = "BellaTro.Ribbon.Highlighter.HighlighterTaskPane";
            // 
            // SheetManagerTaskPaneCollectionItem
            // 
            this.SheetManagerTaskPaneCollectionItem.AlwaysShowHeader = true;
            this.SheetManagerTaskPaneCollectionItem.CloseButton = true;
            this.SheetManagerTaskPaneCollectionItem.IsMinimizedStateAllowed = false;
            this.SheetManagerTaskPaneCollectionItem.Position = AddinExpress.XL.ADXExcelTaskPanePosition.Bottom;
            this.SheetManagerTaskPaneCollectionItem.TaskPaneClassName = "BellaTro.Ribbon.SheetManager.SheetManagerTaskPane";
            // 
            // ProtectionManagerTaskPaneCollectionItem
            // 
            this.ProtectionManagerTaskPaneCollectionItem.IsHiddenStateAllowed = false;
            this.ProtectionManagerTaskPaneCollectionItem.IsMinimizedStateAllowed = false;
            this.ProtectionManagerTaskPaneCollectionItem.Position = AddinExpress.XL.ADXExcelTaskPanePosition.Bottom;
            this.ProtectionManagerTaskPaneCollectionItem.RegionBorder = AddinExpress.XL.ADXRegionBorderStyle.None;
            this.ProtectionManagerTaskPaneCollectionItem.Splitter = AddinExpress.XL.ADXExcelSplitter.None;
            this.ProtectionManagerTaskPaneCollectionItem.TaskPaneClassName = "BellaTro.Ribbon.ProtectionManager.ProtectionManagerTaskPane";
            // 
            // LoadingImageList
            // 
            this.LoadingImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("LoadingImageList.ImageStream")));
            this.LoadingImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.LoadingImageList.Images.SetKeyName(0, "RALBEVEL-iconen-loading-01.png");
            this.LoadingImageList.Images.SetKeyName(1, "RALBEVEL-iconen-loading-02.png");
            this.LoadingImageList.Images.SetKeyName(2, "RALBEVEL-iconen-loading-03.png");
            this.LoadingImageList.Images.SetKeyName(3, "RALBEVEL-iconen-loading-04.png");
            this.LoadingImageList.Images.SetKeyName(4, "RALBEVEL-iconen-loading-05.png");
            this.LoadingImageList.Images.SetKeyName(5, "RALBEVEL-iconen-loading-06.png");
            this.LoadingImageList.Images.SetKeyName(6, "RALBEVEL-iconen-loading-07.png");
            this.LoadingImageList.Images.SetKeyName(7, "RALBEVEL-iconen-loading-08.png");
            // 
            // adxKeyboardShortcutSelectSheet
            // 
            this.adxKeyboardShortcutSelectSheet.ShortcutText = "Ctrl+Shift+T";
            this.adxKeyboardShortcutSelectSheet.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel;
            this.adxKeyboardShortcutSelectSheet.Action += new AddinExpress.MSO.ADXAction_EventHandler(this.adxKeyboardShortcutSelectSheet_Action);
            // 
            // AddinModule
            // 
            this.AddinName = "BellaTro.Ribbon";
            this.HandleShortcuts = true;
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel;
            this.AddinInitialize += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinInitialize);
            this.AddinStartupComplete += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinStartupComplete);
            this.AddinFinalize += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinFinalize);
            this.OnError += new AddinExpress.MSO.ADXError_EventHandler(this.AddinModule_OnError);

        }
        #endregion
        private AddinExpress.MSO.ADXRibbonTab BellaTroRibbon;
        private AddinExpress.MSO.ADXRibbonGroup AnalyzerGroup;
        private AddinExpress.MSO.ADXRibbonGroup VisualizeStructureGroup;
        private AddinExpress.MSO.ADXRibbonGroup CellsAndFormulasGroup;
        private AddinExpress.MSO.ADXRibbonGroup RiskManagementGroup;
        private AddinExpress.MSO.ADXRibbonGroup PdfReportingGroup;
        private AddinExpress.MSO.ADXRibbonGroup MyBellaTroGroup;
        private System.Windows.Forms.ImageList IconImageList;
        private AddinExpress.MSO.ADXRibbonButton AnalyzeNowButton;
        private AddinExpress.MSO.ADXRibbonButton VisualizeDataModelButton;
        private AddinExpress.MSO.ADXRibbonButton FormulaBreakdownButton;
        private AddinExpress.MSO.ADXRibbonButton RiskOverviewButton;
        private AddinExpress.MSO.ADXRibbonButton RisksInExcelCopyButton;
        private AddinExpress.MSO.ADXRibbonButton FullReportButton;
        private AddinExpress.MSO.ADXRibbonButton SummaryReportButton;
        private AddinExpress.MSO.ADXRibbonButton SettingsButton;
        private AddinExpress.MSO.ADXRibbonButton UnlockProVersionButton;
        private AddinExpress.MSO.ADXRibbonButton HelpButton;
        private AddinExpress.MSO.ADXRibbonGroup LastAnalysisDateSection;
        private AddinExpress.MSO.ADXRibbonLabel LastAnalysisDate;
        private AddinExpress.MSO.ADXRibbonLabel ReanalyzeToRefresh;
        private AddinExpress.MSO.ADXRibbonButton UnhideEverythingButton;
        public AddinExpress.XL.ADXExcelTaskPanesCollectionItem BrowserTaskPaneCollectionItem;
        private AddinExpress.MSO.ADXRibbonButton VbaButton;
        public AddinExpress.MSO.ADXRibbonButton HighlighterButton;
        private AddinExpress.XL.ADXExcelTaskPanesManager BellaTroTaskPanesManager;
        public AddinExpress.XL.ADXExcelTaskPanesCollectionItem HighlighterTaskPaneCollectionItem;
        internal System.Windows.Forms.ImageList LoadingImageList;
        private AddinExpress.MSO.ADXRibbonButton SheetManagerButton;
        private AddinExpress.MSO.ADXKeyboardShortcut adxKeyboardShortcutSelectSheet;
        public AddinExpress.XL.ADXExcelTaskPanesCollectionItem SheetManagerTaskPaneCollectionItem;
        private AddinExpress.MSO.ADXRibbonButton ProtectionManager;
        public AddinExpress.XL.ADXExcelTaskPanesCollectionItem ProtectionManagerTaskPaneCollectionItem;
    }
}
