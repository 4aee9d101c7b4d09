namespace BellaTro.Ribbon.Shared.Translations
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // Deze klasse is automatisch gegenereerd door StronglyTypedResourceBuilder
    // klasse via een hulpprogramma, zoals ResGen of Visual Studio.
    // Als u een lid wilt toevoegen of verwijderen, bewerkt u het .ResX-bestand
    // en voert u ResGen opnieuw uit met de optie /str, of u verwijdert het
    // VB-project en maakt het opnieuw.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal strings() {
        }
        
        /// <summary>
        ///   Retourneert de in de cache opgeslagen ResourceManager-instantie die wordt gebruikt door deze klasse.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BellaTro.Ribbon.Shared.Translations.strings", typeof(strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overschrijft de CurrentUICulture-eigenschap van de huidige thread voor alle
        ///   resource lookups waarbij deze sterk getypte resourceklasse wordt gebruikt.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Zoekt een lokale tekenreeks met de naam AnalyzeNow.
        /// </summary>
        public static string AnalyzeNow {
            get {
                return ResourceManager.GetString("AnalyzeNow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een lokale tekenreeks met de naam Analyzing.
        /// </summary>
        public static string Analyzing {
            get {
                return ResourceManager.GetString("Analyzing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een lokale tekenreeks met de naam apply.
        /// </summary>
        public static string apply {
            get {
                return ResourceManager.GetString("apply", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een lokale tekenreeks met de naam cancel.
        /// </summary>
        public static string cancel {
            get {
                return ResourceManager.GetString("cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Zoekt een lokale tekenreeks met de naam check_updates.
        /// </summary>
        public static string check_updates {
            get {
                return ResourceManager.GetString("check_updates", resourceCulture);
            }
        }

        public static string detailed_report
        {
            get
            {
                return ResourceManager.GetString("detailed_report", resourceCulture);
            }
        }

        public static string email
        {
            get
            {
                return ResourceManager.GetString("email", resourceCulture);
            }
        }

        public static string formula_overview
        {
            get
            {
                return ResourceManager.GetString("formula_overview", resourceCulture);
            }
        }

        public static string generate_risk_overview
        {
            get
            {
                return ResourceManager.GetString("generate_risk_overview", resourceCulture);
            }
        }

        /// <summary>
        ///   Zoekt een lokale tekenreeks met de naam GeneratePDF.
        /// </summary>
        public static string GeneratePDF
        {
            get
            {
                return ResourceManager.GetString("GeneratePDF", resourceCulture);
            }
        }

        /// <summary>
        ///   Zoekt een lokale tekenreeks met de naam help.
        /// </summary>
        public static string help
        {
            get
            {
                return ResourceManager.GetString("help", resourceCulture);
            }
        }

        public static string highlighter
        {
            get
            {
                return ResourceManager.GetString("highlighter", resourceCulture);
            }
        }

        public static string incorrectPassword
        {
            get
            {
                return ResourceManager.GetString("incorrectPassword", resourceCulture);
            }
        }

        public static string interactive_report {
            get {
                return ResourceManager.GetString("interactive_report", resourceCulture);
            }
        }

        public static string interactive_risks
        {
            get
            {
                return ResourceManager.GetString("interactive_risks", resourceCulture);
            }
        }

        public static string load_object
        {
            get
            {
                return ResourceManager.GetString("load_object", resourceCulture);
            }
        }

        public static string login
        {
            get
            {
                return ResourceManager.GetString("login", resourceCulture);
            }
        }

        public static string logout
        {
            get
            {
                return ResourceManager.GetString("logout", resourceCulture);
            }
        }

        public static string NotificationButton_StateReady
        {
            get
            {
                return ResourceManager.GetString("NotificationButton_StateReady", resourceCulture);
            }
        }

        public static string password
        {
            get
            {
                return ResourceManager.GetString("password", resourceCulture);
            }
        }

        public static string Reanalyze
        {
            get
            {
                return ResourceManager.GetString("Reanalyze", resourceCulture);
            }
        }

        public static string ReanalyzeToRefresh
        {
            get
            {
                return ResourceManager.GetString("ReanalyzeToRefresh", resourceCulture);
            }
        }

        public static string settings
        {
            get
            {
                return ResourceManager.GetString("settings", resourceCulture);
            }
        }

        public static string sheet_references
        {
            get
            {
                return ResourceManager.GetString("sheet_references", resourceCulture);
            }
        }

        public static string sheetsDone
        {
            get
            {
                return ResourceManager.GetString("sheetsDone", resourceCulture);
            }
        }

        public static string submit
        {
            get
            {
                return ResourceManager.GetString("submit", resourceCulture);
            }
        }

        public static string summary_report {
            get {
                return ResourceManager.GetString("summary_report", resourceCulture);
            }
        }

        public static string unlock_everything
        {
            get
            {
                return ResourceManager.GetString("unlock_everything", resourceCulture);
            }
        }

        public static string unlockSheet
        {
            get
            {
                return ResourceManager.GetString("unlockSheet", resourceCulture);
            }
        }

        public static string workbook_overview {
            get {
                return ResourceManager.GetString("workbook_overview", resourceCulture);
            }
        }
    }
}
