/*
 * Keeps the add-in's process-wide session state in static members: uploaded workbook ids and
 * change flags keyed by workbook full name, the active workbook, one shared BackgroundWorker and
 * Timer, and the screen position and height for the embedded browser. Setting Status,
 * HasNotification or HasBrowser stores the value and then calls UpdateRibbonStatusAction, so the
 * ribbon refreshes only once that hook is assigned. GetWorkbookId and CheckForInternetConnection
 * report failure by throwing ArgumentException through Assert.IsTrue. Cleanup deletes the
 * temporary files listed in DocumentLocations that no other handle holds open.
 */
namespace BellaTro.Ribbon.Shared.Functions
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Timers;
    using Helpers;
    using Excel = Microsoft.Office.Interop.Excel;
    using System.Net.Sockets;

    public class SessionController
    {
        public const int Timeout = 60000;
        /// <summary>
        /// Keyed by Workbook.FullName, as GetWorkbookId reads it; the value is the id returned for
        /// that workbook.
        /// </summary>
        public static Dictionary<string, string> WorkbookId { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Keyed by Workbook.FullName; WorkbookHandlerContainer removes a workbook's entry when
        /// that workbook is about to close.
        /// </summary>
        public static Dictionary<string, bool> WorkbookChanged { get; set; } = new Dictionary<string, bool>();
        public static Excel.Workbook ActiveWorkbook;
        /// <summary>
        /// The setter is private because ResetBackgroundWorker is the only place that swaps in a
        /// new instance, so handlers attached to an earlier instance do not carry over.
        /// </summary>
        public static BackgroundWorker Worker { get; private set; } = new BackgroundWorker();
        public static int LoadCount { get; set; } = 0;
        public static Timer Timer { get; } = new Timer();

        public static List<string> DocumentLocations { get; set; } = new List<string>();

        public static List<string> ExcelExtensions { get; } = new List<string>
        {
            ".xlsx",
            ".xlsm",
            ".xlsb",
            ".xltx",
            ".xltm",
            ".xls",
            ".xlt",
            ".xls",
            ".xml",
            ".xml",
            ".xlam",
            ".xla",
            ".xlw"
        };

        public static List<string> PdfExtensions { get; } = new List<string>
        {
            ".pdf"
        };

        public static Point ScreenPosition { get; set; } = new Point(0, 0);

        public static int ScreenHeight { get; set; } = 0;

        public static readonly List<string> StatusOptions = new List<string> { "Authenticating", "Uploading", "Analyzing" };
        private static string StatusValue { get; set; } = string.Empty;

        public static bool HasNotification
        {
            get => HasNotificationValue;
            set
            {
                HasNotificationValue = value;
                UpdateRibbonStatusAction?.Invoke();
            }
        }

        /// <summary>
        /// Called after every change to Status, HasNotification or HasBrowser; while it is null
        /// those setters only store the value.
        /// </summary>
        public static Action UpdateRibbonStatusAction { get; set; }

        public static Action StartProcessAction { get; set; }

        public static string Status
        {
            get => StatusValue;
            set
            {
                StatusValue = value;
                UpdateRibbonStatusAction?.Invoke();
            }
        }

        public static bool HasBrowser
        {
            get => HasBrowserValue;
            set
            {
                HasBrowserValue = value;
                UpdateRibbonStatusAction?.Invoke();
            }
        }

        private static bool HasBrowserValue { get; set; }

        private static bool HasNotificationValue { get; set; }

        public static bool IsLoading()
        {
            return Worker.IsBusy;
        }

        /// <summary>
        /// Disposes the current worker and creates a new one, so DoWork and RunWorkerCompleted
        /// handlers from earlier runs are not called again.
        /// </summary>
        public static void ResetBackgroundWorker()
        {
            Worker.Dispose();
            Worker = new BackgroundWorker();
        }

        /// <summary>
        /// Checks general reachability first and the configured server second; each check throws
        /// with its own message. The server port is the URI's port when positive, otherwise 443 for
        /// https and 80 for any other scheme.
        /// </summary>
        public static void CheckForInternetConnection()
        {
            Assert.IsTrue("There is no active internet connection.", CheckForConnection("www.google.com", 80));

            var server = new Settings.RibbonRegistrySettings().GetServer();
            var uri = new UriBuilder(server);
            var port = uri.Port > 0 ? uri.Port : uri.Scheme == "https" ? 443 : 80;
            Assert.IsTrue("Cannot connect to BellaTro.", CheckForConnection(uri.Host, port));
        }

        /// <summary>
        /// Files still open elsewhere are skipped, and entries are never removed from
        /// DocumentLocations, so a later call tries them again.
        /// </summary>
        public static void Cleanup()
        {
            foreach (var c in DocumentLocations)
            {
                if (File.Exists(c) && !IsFileLocked(c))
                {
                    File.Delete(c);
                }
            }
        }

        /// <summary>
        /// Opening with FileShare.None fails while any other handle is open. A missing file raises
        /// FileNotFoundException, an IOException, so it also reports true. Other exceptions, such
        /// as access denied, propagate.
        /// </summary>
        public static bool IsFileLocked(string file)
        {
            FileStream stream;
            try
            {
                stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException)
            {
                return true;
            }

            stream.Close();
            return false;
        }

        /// <summary>
        /// Throws ArgumentException when there is no active workbook or no id is stored under its
        /// FullName; otherwise it returns the stored id.
        /// </summary>
        public static string GetWorkbookId()
        {
            Assert.IsTrue("No active workbook found.", ActiveWorkbook != null);

            if (ActiveWorkbook == null)
            {
                return null;
            }

            Assert.IsTrue("Workbook has not been uploaded.", WorkbookId.ContainsKey(ActiveWorkbook.FullName));
            return WorkbookId[ActiveWorkbook.FullName];
        }

        /// <summary>
        /// The TcpClient constructor connects at once. Any exception, including a failed host
        /// lookup or a refused connection, yields false.
        /// </summary>
        private static bool CheckForConnection(string uri, int port)
        {
            try
            {
                var client = new TcpClient(uri, port);
                client.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// SetParent makes one native window the child of another.
        /// </summary>
        internal static class NativeMethods
        {
            [DllImport(@"user32.dll", SetLastError = true)]
            public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);
        }
    }
}
