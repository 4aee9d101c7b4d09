/*
 * Connects an Excel ribbon and its task panes to per-workbook and per-worksheet session state, and
 * keeps button enablement and captions matched to that state. AddinInitialize creates the services
 * and subscribes to Excel's workbook and sheet events. Each of those events activates the matching
 * item in SessionManager and then calls UpdateRibbonStatus, which is the one place that derives
 * which buttons are enabled. Server-backed buttons share one sequence: EnsureStableState, a TCP
 * reachability probe, an optional busy check, login, the action itself, then a ribbon refresh.
 * AddinFinalize disposes the shared services and sets a flag that keeps OnError from opening
 * dialogs or resetting during shutdown.
 */
using System;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Excel;
using AddinExpress.XL;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using BellaTro.Ribbon.Login;
using BellaTro.Ribbon.Settings;
using System.Threading.Tasks;
using System.Net;
using System.Net.Sockets;
using BellaTro.Ribbon.Highlighter;
using BellaTro.Ribbon.UnhideRehide;
using System.Collections.Generic;
using BellaTro.Ribbon.BrowserWindow;
using BellaTro.Ribbon.Analysis;
using BellaTro.Ribbon.Common;
using BellaTro.Ribbon.Session;
using NLog;
using BellaTro.Ribbon.ExtensionMethods;
using BellaTro.Ribbon.Reports;
using BellaTro.Ribbon.ProtectionManager;
using BellaTro.Ribbon.SheetManager;
using BellaTro.Ribbon.SheetNavigator;
using Dispatcher = System.Windows.Threading.Dispatcher;

namespace BellaTro.Ribbon
{
  /// <summary>
  /// Add-in Express Add-in Module
  /// </summary>
  [GuidAttribute("81380e6a-7651-4f80-8232-cfa635f26349"), ProgId("BellaTro.Ribbon.AddinModule")]
  public partial class AddinModule : ADXAddinModule
  {
    private static readonly Logger MyLogger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Highlighter coordination flags that start false; this class never reads or writes them after
    /// initialization.
    /// </summary>
    internal bool HighlighterIsCalculating { get; set; } = false;
    internal bool HighlighterShouldCancel { get; set; } = false;

    /// <summary>
    /// Created in AddinInitialize. HidePanels compares against this instance by reference, so
    /// callers pass this exact object to keep the browser visible.
    /// </summary>
    private BrowserManager _browserManager;
    /// <summary>
    /// Set at the start of AddinFinalize. OnError checks it to skip its message box and Reset once
    /// shutdown has begun.
    /// </summary>
    private bool _finalizerHasBeenCalled;
    /// <summary>
    /// Asked by UpdateRibbonStatus and the unhide button whether a workbook is currently unhidden.
    /// It is disposed and set to null in AddinFinalize.
    /// </summary>
    private UnhidingService _unhidingService = new UnhidingService();
    private WorkbookAnalyzer _workbookAnalyzer;
    /// <summary>
    /// Maps the unhidden state to the unhide button's icon index in IconImageList and its caption.
    /// false gives index 10 and "Unhide Everything"; true gives index 11 and "Rehide". The values
    /// are anonymous objects, so callers read them through dynamic.
    /// </summary>
    public static readonly Dictionary<bool, object> UnhideRehideButtonInfo = new Dictionary<bool, object>()
    {
      { false, new { Image = 10, Caption = "Unhide Everything" } },
      { true, new { Image = 11, Caption = "Rehide" } },
    };

    internal bool HighlighterShouldRefresh { get; set; } = false;

    /// <summary>
    /// While true, SheetActivate ignores sheet switches, so the session's current worksheet and the
    /// ribbon stay unchanged.
    /// </summary>
    internal bool ProtectionManagerIsTemporarilySwitchingForPasswordProtection { get; set; } = false;

    /// <summary>
    /// Holds the current workbook and worksheet plus their per-item state objects. The Excel event
    /// handlers move the current pointers with Activate. It is disposed and set to null in
    /// AddinFinalize.
    /// </summary>
    internal SessionManager SessionManager { get; private set; } = new SessionManager();

    /// <summary>
    /// Wraps Excel's main window handle so dialogs can be shown modal to Excel. The handle is read
    /// from the host each time it is requested rather than stored.
    /// </summary>
    private class Win32Window : IWin32Window
    {
      public IntPtr Handle => new IntPtr(CurrentInstance.ExcelApp.Hwnd);
    }

    /// <summary>
    /// Owner window passed to ShowDialog for the settings and sheet-selection dialogs.
    /// </summary>
    internal IWin32Window Win32WindowInstance { get; } = new Win32Window();

    internal ProtectionService _protectionService { get; } = new ProtectionService();

    /// <summary>
    /// EnableVisualStyles has to run before any Windows Forms control is created, so it precedes
    /// InitializeComponent.
    /// </summary>
    public AddinModule()
    {
      System.Windows.Forms.Application.EnableVisualStyles();
      InitializeComponent();
    }

    /// <summary>
    /// Captured in AddinInitialize on Excel's UI thread and null before then. Handlers use it to
    /// return to that thread after awaits that ran with ConfigureAwait(false).
    /// </summary>
    public System.Windows.Threading.Dispatcher Dispatcher { get; private set; }

    internal AddinUpdater AddinUpdater { get; set; }

    internal Highlighter.HighlighterCalculator Calculator { get; set; }

    /// <summary>
    /// Returns the running Add-in Express module as this type, or null if that cast fails.
    /// </summary>
    internal static AddinModule CurrentInstance => ADXAddinModule.CurrentInstance as AddinModule;

    internal Excel.Application ExcelApp => this.HostApplication as Excel.Application;

    /// <summary>
    /// Set to true when BeforeClose cancels a close because the highlighter is enabled. This class
    /// never sets it back to false.
    /// </summary>
    internal bool HighlighterShouldCloseWorkbook { get; set; }

    /// <summary>
    /// Set to true when BeforeSave cancels a save because the highlighter is enabled. This class
    /// never sets it back to false.
    /// </summary>
    internal bool HighlighterShouldSaveWorkbook { get; set; }

    /// <summary>
    /// The task pane properties resolve their pane through the collection item on every access
    /// rather than caching it in a field.
    /// </summary>
    internal BrowserTaskPane BrowserTaskPane => BrowserTaskPaneCollectionItem.GetInstanceOrCreate<BrowserTaskPane>();

    internal HighlighterTaskPane HighlighterTaskPane => HighlighterTaskPaneCollectionItem.GetInstanceOrCreate<HighlighterTaskPane>();

    /// <summary>
    /// Created in AddinInitialize. IsLoading() gates the server operations and also drives button
    /// enablement in UpdateRibbonStatus.
    /// </summary>
    internal LoadingIndication LoadingIndication { get; set; }

    internal SheetManagerTaskPane SheetManagerTaskPane => SheetManagerTaskPaneCollectionItem.GetInstanceOrCreate<SheetManagerTaskPane>();

    internal ProtectionManagerTaskPane ProtectionManagerTaskPane => ProtectionManagerTaskPaneCollectionItem.GetInstanceOrCreate<ProtectionManagerTaskPane>();

    internal UserManager UserManager { get; private set; }

    /// <summary>
    /// Handles the Ctrl+Shift+T shortcut configured on the module. It opens the sheet-selection
    /// dialog modal to Excel, and does nothing when no workbook is open.
    /// </summary>
    private void adxKeyboardShortcutSelectSheet_Action(object sender)
    {
      if (ExcelApp.ActiveWorkbook != null)
      {
        var form = new SelectSheetForm();
        form.ShowDialog(this.Win32WindowInstance);
      }
    }

    /// <summary>
    /// Sets all ribbon buttons that should only be available after a workbook/sheet has been analyzed to Enabled = false.
    /// </summary>
    private void DisableAllRibbonButtons()
    {
      // SheetManagerButton and the Protection Manager button are not in this list, so their
      // enabled state is left as it was.
      var buttons = new[]
        {
          AnalyzeNowButton,
          FormulaBreakdownButton,
          FullReportButton,
          HelpButton,
          HighlighterButton,
          RiskOverviewButton,
          RisksInExcelCopyButton,
          SettingsButton,
          SummaryReportButton,
          UnhideEverythingButton,
          UnlockProVersionButton,
          VbaButton,
          VisualizeDataModelButton
        };
      foreach (var x in buttons)
        x.Enabled = false;
    }

    /// <summary>
    /// Returns the add-in to an idle, logged-out state. Because the user is logged out when
    /// UpdateRibbonStatus runs at the end, every server-backed button stays disabled until the next
    /// successful login.
    /// </summary>
    private void Reset()
    {
      this.SessionManager.Flush();
      this.LoadingIndication.Stop();
      this.DisableAllRibbonButtons();
      // Reset keeps these four enabled because they do not depend on a login or analysis. Analyze
      // Now is also the way to recover.
      this.AnalyzeNowButton.Enabled = true;
      this.HelpButton.Enabled = true;
      this.HighlighterButton.Enabled = true;
      this.UnhideEverythingButton.Enabled = true;
      // Logout keeps the stored credentials and shows no message.
      this.UserManager.Logout(true, null);
      // Re-activating the Excel workbook that is active gives UpdateRibbonStatus a current
      // workbook to work from after the Flush.
      this.SessionManager.Activate(this.ExcelApp.ActiveWorkbook);
      this.UpdateRibbonStatus();
    }

    /// <summary>
    /// Stops the loading indication and writes the "analyzed" captions from the stored
    /// LastAnalysis. If no workbook is current, it returns before doing anything, including
    /// stopping the indication. On the failed-upload path, UpdateRibbonStatus runs right after it
    /// and rewrites these captions from state.
    /// </summary>
    private void StopAnalyzingIndication()
    {
      // Guard clauses

      MyLogger.Trace("StopAnalyzingIndication " + this.SessionManager.CurrentWorkbook?.Name);
      var wb = this.SessionManager.CurrentWorkbook;
      if (wb == null) return;
      var state = this.SessionManager.GetOrCreateWorkbookState(wb);

      this.LoadingIndication.Stop();
      this.AnalyzeNowButton.Caption = "Reanalyze";
      // Day-first date with a 24-hour clock, the same format UpdateRibbonStatus uses.
      this.LastAnalysisDate.Caption = state.LastAnalysis.ToString("dd/MM/yyyy HH:mm");
      this.ReanalyzeToRefresh.Caption = "(Reanalyze to refresh)";
    }

    /// <summary>
    /// Derives every state-dependent button from three inputs: login, whether the workbook has been
    /// analyzed, and whether a loading indication is running. For example, a user who is logged in,
    /// with an analyzed workbook and an upload in progress, gets true &amp;&amp; true &amp;&amp;
    /// false, so all eight buttons in the list are disabled.
    /// </summary>
    private void UpdateRibbonStatus()
    {
      // Guard clauses

      MyLogger.Trace("UpdateRibbonStatus " + this.SessionManager.CurrentWorkbook?.Name);
      var wb = this.SessionManager.CurrentWorkbook;
      if (wb == null) return;
      var state = this.SessionManager.GetOrCreateWorkbookState(wb);

      if (state == null)
        return;

      // A LastAnalysis still at DateTime.MinValue means the workbook has never been analyzed.
      // AnalyzeNow sets it only when the server reports Analyzed.
      bool wsAnalyzed = state.LastAnalysis > DateTime.MinValue;
      // True when no loading indication is running. Every server-backed button below is enabled
      // only while idle, so a second upload or download cannot start during one in progress.
      var notLoading = !this.LoadingIndication.IsLoading();

      var unhidden = _unhidingService.IsInUnhiddenState(wb);

      var buttons = new[]
      {
        this.VisualizeDataModelButton,
        this.RiskOverviewButton,
        this.VbaButton,
        this.FullReportButton,
        this.SummaryReportButton,
        this.FormulaBreakdownButton,
        this.RisksInExcelCopyButton,
        this.UnlockProVersionButton
      };
      bool enabled = this.UserManager.UserIsLoggedIn && wsAnalyzed && notLoading;
      foreach (var x in buttons)
        x.Enabled = enabled;

      // Analyze Now depends only on being idle, because its handler performs the login itself.
      this.AnalyzeNowButton.Enabled = notLoading;

      if (wsAnalyzed)
      {
        this.AnalyzeNowButton.Caption = "Reanalyze";
        this.LastAnalysisDate.Caption = state.LastAnalysis.ToString("dd/MM/yyyy HH:mm");
        this.ReanalyzeToRefresh.Caption = "(Reanalyze to refresh)";
      }
      else
      {
        this.AnalyzeNowButton.Caption = "Analyze Now";
        this.LastAnalysisDate.Caption = "<Not analyzed yet>";
        this.ReanalyzeToRefresh.Caption = "";
      }

      this.SettingsButton.Enabled = notLoading;
      // dynamic is needed because the dictionary values are anonymous types. For example, an
      // unhidden workbook selects entry true, giving image 11 and the caption "Rehide".
      this.UnhideEverythingButton.Image = ((dynamic)AddinModule.UnhideRehideButtonInfo[unhidden]).Image;
      this.UnhideEverythingButton.Caption = ((dynamic)AddinModule.UnhideRehideButtonInfo[unhidden]).Caption;
    }

    /// <summary>
    /// Resolves the host of the server URL stored in the registry and tries a TCP connection to
    /// each address it resolves to, returning true on the first one that connects. If the URL has
    /// no explicit port, UriBuilder supplies the scheme's default, for example 443 for https. The
    /// probe runs synchronously on the calling thread.
    /// </summary>
    public static bool CanConnectToServer()
    {
      using (var settings = new RibbonRegistrySettings())
      {
        string url = settings.GetServer();
        UriBuilder uriBuilder = new UriBuilder(url);
        var host = uriBuilder.Host;
        var port = uriBuilder.Port;

        IPHostEntry iphostentry = null;
        // Any failure to resolve the host is reported as no connection.
        try { iphostentry = Dns.GetHostEntry(host); }
        catch { return false; }
        foreach (IPAddress ipaddress in iphostentry.AddressList)
        {
          IPEndPoint RemoteEndPoint = new IPEndPoint(ipaddress, port);
          using (Socket sock = new Socket(RemoteEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp))
          {
            try { sock.Connect(RemoteEndPoint); }
            catch (SocketException) { continue; }
            if (sock.Connected)
              return true;
          }
        }
        return false;
      }
    }

    /// <summary>
    /// Builds a warning that names the configured server and shows it through the dispatcher so the
    /// message box opens on Excel's UI thread.
    /// </summary>
    private void WarnOfNoConnection()
    {
      using (var settings = new RibbonRegistrySettings())
      {
        string server = settings.GetServer();
        string message = string.Format(
          "Cannot establish a connection to the BellaTro server {0}. Please try again later.",
          server);
        string caption = "No Connection";

        this.Dispatcher.Invoke(() =>
        MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning)
        );
      }
    }

    /// <summary>
    /// The flag is set first so that errors raised during teardown are only logged. Each service is
    /// disposed and then set to null.
    /// </summary>
    private void AddinModule_AddinFinalize(object sender, EventArgs e)
    {
      MyLogger.Trace("AddinModule_AddinFinalize.Enter");
      this._finalizerHasBeenCalled = true;
      this.SessionManager?.Dispose();
      this.SessionManager = null;
      HighlighterConfigData.Clear();
      this.Calculator?.Dispose();
      this.Calculator = null;
      this._unhidingService?.Dispose();
      this._unhidingService = null;
      MyLogger.Trace("AddinModule_AddinFinalize.Leave");
    }

    /// <summary>
    /// Logging is configured before anything else so the later Trace calls reach its targets. The
    /// services are created before the Excel events are subscribed, because those handlers call
    /// UpdateRibbonStatus, which uses UserManager and LoadingIndication.
    /// </summary>
    private void AddinModule_AddinInitialize(object sender, EventArgs e)
    {
      LogManager.Configuration = new RalbevelLoggingConfiguration();
      MyLogger.Trace("AddinModule_AddinInitialize");
      // Runs on Excel's UI thread, so this is the dispatcher that marshals work back to it.
      this.Dispatcher = Dispatcher.CurrentDispatcher;
      this.UserManager = new UserManager();
      this.LoadingIndication = new LoadingIndication();
      this._browserManager = new BrowserManager();
      this._workbookAnalyzer = new WorkbookAnalyzer();

      this.ExcelApp.SheetActivate += ExcelApp_SheetActivate;
      this.ExcelApp.WorkbookActivate += ExcelApp_WorkbookActivate;
      this.ExcelApp.WorkbookBeforeClose += ExcelApp_WorkbookBeforeClose;
      this.ExcelApp.WorkbookBeforeSave += ExcelApp_WorkbookBeforeSave;
      this.ExcelApp.WorkbookNewSheet += ExcelApp_WorkbookNewSheet;
      this.ExcelApp.WorkbookOpen += ExcelApp_WorkbookOpen;
    }

    /// <summary>
    /// Refreshes the ribbon for the workbook that is open at startup, then runs the update check
    /// only when the registry setting allows it. The settings object is disposed before the updater
    /// runs.
    /// </summary>
    private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
    {
      MyLogger.Trace("AddinModule_AddinStartupComplete");
      UpdateRibbonStatus();

      using (var settings = new RibbonRegistrySettings())
      {
        if (!settings.AutomaticallyCheckForUpdates)
        {
          MyLogger.Trace("AutomaticallyCheckForUpdates disabled via registry.");
          return;
        }
      }

      AddinUpdater.RunAddinUpdater(withNoUpdateAvailableMessage: false);
    }

    private void AddinModule_OnError(ADXErrorEventArgs e)
    {
      MyLogger.Error(e.ADXError, $"Error logged by AddinModule_OnError: {e.ADXError.Message}. (_finalizerHasBeenCalled: {this._finalizerHasBeenCalled})");

      if (!this._finalizerHasBeenCalled)
      {
        MessageBox.Show("Something went wrong with the BellaTro Ribbon. Please reanalyze to try again.\r\n\r\n" + e.ADXError.Message);
      }
      // Before shutdown, any unhandled add-in error returns the add-in to a logged-out, idle
      // state. Marking the error handled stops Add-in Express from reporting it again.
      if (!this._finalizerHasBeenCalled) Reset();
      e.Handled = true;
    }

    /// <summary>
    /// Uploads the current workbook, records the analysis time when the server reports Analyzed,
    /// and opens the Visualize page in the browser pane. The busy check comes after the connection
    /// probe, so the probe runs even when an upload is already in progress.
    /// </summary>
    private async void AnalyzeNowButton_OnClick(object sender, IRibbonControl control, bool pressed)
    {
      MyLogger.Trace("AnalyzeNowButton_OnClick");
      this.SessionManager.EnsureStableState();

      if (!CanConnectToServer())
      {
        WarnOfNoConnection();
        return;
      }
      if (this.LoadingIndication.IsLoading()) return;

      if (!await this.UserManager.LoginAsync().ConfigureAwait(false))
      {
        MyLogger.Trace("Login failed.");
        return;
      }

      // The indication is started before the upload so that any UpdateRibbonStatus call during the
      // upload sees IsLoading and keeps the server-backed buttons disabled.
      this.LoadingIndication.Start(this.AnalyzeNowButton, "Uploading…");

      // If no activation event has set a current workbook yet, Excel's active workbook is used.
      if (this.SessionManager.CurrentWorkbook == null)
      {
        this.SessionManager.Activate(this.ExcelApp.ActiveWorkbook);
      }
      Workbook workbook = this.SessionManager.CurrentWorkbook;


      var uploaded = await _workbookAnalyzer.TryUploadAsync(workbook).ConfigureAwait(false);
      if (!uploaded)
      {
        MyLogger.Debug("Workbook upload failed. (" + workbook.Name + ")");
        this.StopAnalyzingIndication();
        UpdateRibbonStatus();
        return;
      }

      // Getting the analysis status is not completely necessary but might be nice for
      // developers – e.g. to catch a change in the underlying analysis status codes.
      var workbookStatus = await _workbookAnalyzer.GetAnalysisStatusAsync(workbook).ConfigureAwait(false);
      MyLogger.Debug($"Workbook analysis status={workbookStatus} ({workbook.Name})");

      if (workbookStatus == WorkbookStatus.Analyzed)
      {
        var state = this.SessionManager.GetOrCreateWorkbookState(workbook);
        // Local time. This value is what UpdateRibbonStatus compares with MinValue to enable the
        // analysis-dependent buttons.
        state.LastAnalysis = DateTime.Now;
      }
      else
      {
        // Shown through the dispatcher because, after ConfigureAwait(false), this code may not be
        // running on the UI thread.
        this.Dispatcher.Invoke(() => MessageBox.Show($"Please try again or contact Fabrikam Software if the problem persists. We apologize for the inconvenience.", "Spreadsheet could not be analyzed",
          MessageBoxButtons.OK, MessageBoxIcon.Error));
      }

      // Both status branches reach this point, so the Visualize page loads even when the status
      // was not Analyzed.
      string token = await this.UserManager.GetTokenAsync();
      string workbookId = this.SessionManager.GetOrCreateWorkbookState(workbook).Id;
      string url = new UrlHelper(RalbevelAppSection.Visualize).GetUrl(workbookId, token);
      CurrentInstance.Dispatcher.Invoke(() => this.BrowserTaskPane.LoadUrl(RalbevelAppSection.Visualize, url));
      this.StopAnalyzingIndication();
      UpdateRibbonStatus();
    }

    /// <summary>
    /// Hides the highlighter and protection panes, then toggles the browser pane on the Visualize
    /// section.
    /// </summary>
    private async void VisualizeDataModelButton_OnClick(object sender, IRibbonControl control, bool pressed)
    {
      this.SessionManager.EnsureStableState();

      if (!CanConnectToServer())
      {
        WarnOfNoConnection();
        return;
      }
      if (!await this.UserManager.LoginAsync().ConfigureAwait(false))
      {
        MyLogger.Trace("Login failed.");
        return;
      }
      HidePanels(ExceptPanel: _browserManager);
      await _browserManager.Toggle(RalbevelAppSection.Visualize).ConfigureAwait(false);
      UpdateRibbonStatus();
    }

    private async void FormulaBreakdownButton_OnClick(object sender, IRibbonControl control, bool pressed)
    {
      this.SessionManager.EnsureStableState();

      if (!CanConnectToServer())
      {
        WarnOfNoConnection();
        return;
      }
      if (!await this.UserManager.LoginAsync().ConfigureAwait(false))
      {
        MyLogger.Trace("Login failed.");
        return;
      }
      HidePanels(ExceptPanel: _browserManager);
      await _browserManager.Toggle(RalbevelAppSection.Formulas).ConfigureAwait(false);
      UpdateRibbonStatus();
    }

    /// <summary>
    /// Downloads the detailed validation PDF. No panels are hidden. The busy check runs before
    /// login, so a second download is refused without prompting for a login.
    /// </summary>
    private async void FullReportButton_OnClick(object sender, IRibbonControl control, bool pressed)
    {
      this.SessionManager.EnsureStableState();

      if (!CanConnectToServer())
      {
        WarnOfNoConnection();
        return;
      }
      if (this.LoadingIndication.IsLoading()) return;

      if (!await this.UserManager.LoginAsync().ConfigureAwait(false))
      {
        MyLogger.Trace("Login failed.");
        return;
      }
      await PdfReportFetcher.DownloadPdf(this.FullReportButton, PdfReportMode.DetailedValidationReport).ConfigureAwait(false);
      UpdateRibbonStatus();
    }

    /// <summary>
    /// Opens the help page with the shell's default handler for the URL. No login or connection
    /// check is made.
    /// </summary>
    private void HelpButton_OnClick(object sender, IRibbonControl control, bool pressed)
    {
      SessionManager.EnsureStableState();
      System.Diagnostics.Process.Start("https://www.bellatro.example/help/");
    }

    /// <summary>
    /// Runs entirely locally, with no connection check and no login. The toggle runs on the UI
    /// thread, and nothing happens when no worksheet is current.
    /// </summary>
    private void HighlighterButton_OnClick(object sender, IRibbonControl control, bool pressed)
    {
      this.SessionManager.EnsureStableState();

      HidePanels(ExceptPanel: HighlighterTaskPane);

      this.Dispatcher.Invoke(() =>
      {
        if (this.SessionManager.CurrentWorksheet == null) return;
        var state = this.SessionManager.GetOrCreateWorksheetState(this.SessionManager.CurrentWorksheet);
        var highlighter = state.Highlighter;
        highlighter.Toggle();
      });
    }

    /// <summary>
    /// Unlike the other browser sections, this handler hides only the highlighter pane before
    /// toggling the browser on the Risks section.
    /// </summary>
    private async void RiskOverviewButton_OnClick(object sender, IRibbonControl control, bool pressed)
    {
      SessionManager.EnsureStableState();

      if (!CanConnectToServer())
      {
        WarnOfNoConnection();
        return;
      }

      if (!await this.UserManager.LoginAsync().ConfigureAwait(false))
      {
        MyLogger.Trace("Login failed.");
        return;
      }

      this.HighlighterTaskPane.Hide();

      await _browserManager.Toggle(RalbevelAppSection.Risks).ConfigureAwait(false);
      UpdateRibbonStatus();
    }

    /// <summary>
    /// Login is attempted before the busy check, so the busy case is only detected after a login
    /// prompt.
    /// </summary>
    private async void RisksInExcelCopyButton_OnClick(object sender, IRibbonControl control, bool pressed)
    {
      this.SessionManager.EnsureStableState();

      if (!CanConnectToServer())
      {
        WarnOfNoConnection();
        return;
      }

      if (!await this.UserManager.LoginAsync().ConfigureAwait(false) || this.LoadingIndication.IsLoading())
      {
        MyLogger.Trace("Login failed.");
        return;
      }
      await ExcelReportFetcher.RequestListReportAsync(this.RisksInExcelCopyButton, "Risks").ConfigureAwait(false);
      UpdateRibbonStatus();
    }

    /// <summary>
    /// Settings are saved only when the dialog closes with OK. The ribbon is refreshed either way,
    /// since Settings' own enablement depends on loading state.
    /// </summary>
    private void SettingsButton_OnClick(object sender, IRibbonControl control, bool pressed)
    {
      this.SessionManager.EnsureStableState();

      using (SettingsForm settingsForm = new SettingsForm())
      {
        settingsForm.ShowDialog(this.Win32WindowInstance);
        if (settingsForm.DialogResult == DialogResult.OK)
        {
          settingsForm.SaveSettings();
        }
      }
      UpdateRibbonStatus();
    }

    /// <summary>
    /// The button starts hidden. Sheet-manager state is kept per workbook, while highlighter and
    /// protection state are kept per worksheet. The toggle runs on the UI thread and does nothing
    /// when no workbook is current.
    /// </summary>
    private async void SheetManagerButton_OnClick(object sender, IRibbonControl control, bool pressed)
    {
      this.SessionManager.EnsureStableState();

      await Task.FromResult(new object()).ConfigureAwait(false);
      this.Dispatcher.Invoke(() =>
      {
        if (this.SessionManager.CurrentWorkbook == null) return;
        var state = this.SessionManager.GetOrCreateWorkbookState(this.SessionManager.CurrentWorkbook);
        var sheetManager = state.SheetManagerManager;
        sheetManager.Toggle();
      });
    }

    private async void SummaryReportButton_OnClick(object sender, IRibbonControl control, bool pressed)
    {
      this.SessionManager.EnsureStableState();

      if (!CanConnectToServer())
      {
        WarnOfNoConnection();
        return;
      }
      if (this.LoadingIndication.IsLoading()) return;

      if (!await this.UserManager.LoginAsync().ConfigureAwait(false))
      {
        MyLogger.Trace("Login failed.");
        return;
      }
      await PdfReportFetcher.DownloadPdf(this.SummaryReportButton, PdfReportMode.SummaryReport).ConfigureAwait(false);
      UpdateRibbonStatus();
    }

    private async void VbaButton_OnClick(object sender, IRibbonControl control, bool pressed)
    {
      this.SessionManager.EnsureStableState();

      if (!CanConnectToServer())
      {
        WarnOfNoConnection();
        return;
      }
      if (!await this.UserManager.LoginAsync().ConfigureAwait(false))
      {
        MyLogger.Trace("Login failed.");
        return;
      }

      HidePanels(ExceptPanel: _browserManager);
      await _browserManager.Toggle(RalbevelAppSection.Vba).ConfigureAwait(false);
      UpdateRibbonStatus();
    }

    /// <summary>
    /// Switches between unhiding and re-hiding depending on the service's current state for this
    /// workbook. UpdateRibbonStatus then flips the button's icon and caption to match.
    /// </summary>
    private void UnhideEverythingButton_OnClick(object sender, IRibbonControl control, bool pressed)
    {
      this.SessionManager.EnsureStableState();

      var wb = this.SessionManager?.CurrentWorkbook;
      if (wb == null) { MyLogger.Trace("CurrentWorkbook is null"); return; }

      if (!_unhidingService.IsInUnhiddenState(wb))
      {
        _unhidingService.UnhideEverything(wb);
      }
      else
      {
        _unhidingService.RehideUnhidden(wb);
      }

      UpdateRibbonStatus();
    }

    /// <summary>
    /// Opens the pricing page with the shell's default handler for the URL.
    /// </summary>
    private void UnlockProVersionButton_OnClick(object sender, IRibbonControl control, bool pressed)
    {
      SessionManager.EnsureStableState();
      System.Diagnostics.Process.Start("https://www.bellatro.example/pricing/");
    }

    /// <summary>
    /// Hides the other panes, then toggles the protection manager belonging to the current
    /// worksheet's state.
    /// </summary>
    private void ProtectionManager_OnClick(object sender, IRibbonControl control, bool pressed)
    {
      this.SessionManager.EnsureStableState();

      HidePanels(ExceptPanel: this.ProtectionManagerTaskPane);
      this.SessionManager.GetOrCreateWorksheetState(this.SessionManager.CurrentWorksheet).ProtectionManager.Toggle();
    }

    /// <summary>
    /// Hides every managed panel except the one passed in, which is matched by reference. Reading
    /// the pane properties here can create a pane just so it can be hidden.
    /// </summary>
    private void HidePanels(object ExceptPanel)
    {
      if (HighlighterTaskPane != ExceptPanel) HighlighterTaskPane.Hide();
      if (ProtectionManagerTaskPane != ExceptPanel) ProtectionManagerTaskPane.Hide();
      if (_browserManager != ExceptPanel) _browserManager.Hide();
    }

    /// <summary>
    /// Chart sheets and other non-worksheet sheets are ignored, so the session's current worksheet
    /// always remains an Excel worksheet.
    /// </summary>
    private void ExcelApp_SheetActivate(object sh)
    {
      if (!(sh is Excel.Worksheet sheet)) return;
      if (this.ProtectionManagerIsTemporarilySwitchingForPasswordProtection) return;

      this.SessionManager.Activate(sheet);
      UpdateRibbonStatus();
    }

    private void ExcelApp_WorkbookActivate(Excel.Workbook wb)
    {
      this.SessionManager.Activate(wb);
      UpdateRibbonStatus();
    }

    private void ExcelApp_WorkbookBeforeClose(Excel.Workbook wb, ref bool cancel)
    {
      // A workbook with no active worksheet (none, or a chart sheet) has no worksheet state or
      // highlighter to check, so only its workbook state is dropped.
      if (!(wb.ActiveSheet is Worksheet ws))
      {
        this.SessionManager.DeleteWorkbookStateIfExists(wb);
        return;
      }
      var state = this.SessionManager.GetOrCreateWorksheetState(ws);
      var highlighter = state.Highlighter;

      // With the highlighter on, the close is cancelled, the flag is set, and the highlighter is
      // switched off and refreshed. The workbook stays open and its state is kept.
      if (highlighter.FormState.IsEnabled)
      {
        cancel = true;
        this.HighlighterShouldCloseWorkbook = true;
        highlighter.FormState.IsEnabled = false;
        highlighter.Refresh();
      }
      else
      {
        this.ProtectionManagerTaskPane.Hide();
        this.HighlighterTaskPane.Hide();
        this.SessionManager.DeleteWorkbookStateIfExists(wb);
        // Set for a close that goes ahead. A BeforeSave of this workbook then skips its
        // highlighter check exactly once and clears it.
        _closingWorkbook = wb;
      }
    }

    /// <summary>
    /// The workbook whose close went ahead. It is held until one BeforeSave for that workbook
    /// clears it.
    /// </summary>
    private Excel.Workbook _closingWorkbook;

    /// <summary>
    /// Apart from the single skip for a closing workbook, this checks the highlighter of the
    /// session's current worksheet rather than a sheet taken from the workbook being saved. If that
    /// highlighter is on, the save is cancelled in the same way as a close.
    /// </summary>
    private void ExcelApp_WorkbookBeforeSave(Excel.Workbook workbook, bool saveAsUi, ref bool cancel)
    {
      if (workbook == _closingWorkbook)
      {
        _closingWorkbook = null;
        return;
      }
      var state = this.SessionManager.GetOrCreateWorksheetState(this.SessionManager.CurrentWorksheet);
      var highlighter = state.Highlighter;
      if (highlighter.FormState.IsEnabled)
      {
        cancel = true;
        this.HighlighterShouldSaveWorkbook = true;
        highlighter.FormState.IsEnabled = false;
        highlighter.Refresh();
      }
    }

    /// <summary>
    /// A newly added worksheet becomes the session's current worksheet. New chart sheets are
    /// ignored.
    /// </summary>
    private void ExcelApp_WorkbookNewSheet(Excel.Workbook wb, object sh)
    {
      if (!(sh is Excel.Worksheet sheet)) return;
      this.SessionManager.Activate(sheet);
      UpdateRibbonStatus();
    }

    /// <summary>
    /// An opened workbook becomes current right away, before any WorkbookActivate event, so the
    /// ribbon reflects its state immediately.
    /// </summary>
    private void ExcelApp_WorkbookOpen(Excel.Workbook wb)
    {
      this.SessionManager.Activate(wb);
      UpdateRibbonStatus();
    }
  }
}
