/*
 * Downloads a list report for the current workbook from the configured server and opens it, once
 * the user confirms a warning dialog. RequestListReportAsync checks the dialog result and the
 * workbook, starts the loading indicator, and has a fetcher that holds the mode and workbook id
 * make the HTTP call. CreateAsync wraps that call so any exception becomes a failed result. On
 * success the bytes are written to My Documents under the name from the Content-Disposition header
 * and opened with their default application. The failure returns made after the indicator starts
 * stop it first.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net.Http;
using System.Runtime.Remoting.Messaging;
using System.Threading.Tasks;
using System.Windows.Forms;
using AddinExpress.MSO;
using BellaTro.Ribbon.Common;
using BellaTro.Ribbon.ExtensionMethods;
using BellaTro.Ribbon.Settings;
using HttpClientExtensions = BellaTro.Ribbon.Common.HttpClientExtensions;

namespace BellaTro.Ribbon.Reports
{
    internal class ExcelReportFetcher
    {
        /// <summary>
        /// Read once, when the class is first used, and shared by every call.
        /// </summary>
        private static readonly AddinModule AddinModule = AddinModule.CurrentInstance;
        /// <summary>
        /// SpecialFolder.Personal resolves to the user's My Documents folder.
        /// </summary>
        private static readonly string MyDocuments = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        private readonly string _mode;
        private readonly string _workbookId;

        /// <summary>
        /// Private; instances are made only inside RequestListReportAsync.
        /// </summary>
        private ExcelReportFetcher(string mode, string workbookId)
        {
            _mode = mode;
            _workbookId = workbookId;
        }

        /// <summary>
        /// mode becomes the query flag name: "Risks" sends ListRisks=true.
        /// </summary>
        public static async Task<bool> RequestListReportAsync(ADXRibbonButton ribbonButton, string mode = "Risks")
        {
            MyLogger.Trace($"RequestListReportAsync ribbonButton={ribbonButton}, mode={mode}");

            DialogResult result;
            using (var warningForm = new WarningForm())
            {
                // The form is disposed once the dialog closes; any result other than OK ends the
                // request with nothing downloaded.
                result = warningForm.ShowDialog(AddinModule.Win32WindowInstance);
            }
            if (result != DialogResult.OK)
            {
                return false;
            }

            var workbook = AddinModule.SessionManager.CurrentWorkbook;
            if (workbook == null)
            {
                return false;
            }

            AddinModule.LoadingIndication.Start(ribbonButton, "Downloading...");

            var workbookState = AddinModule.SessionManager.GetOrCreateWorkbookState(workbook);
            var workbookId = workbookState.Id;
            var fetcher = new ExcelReportFetcher(mode, workbookId);
            // Because of ConfigureAwait(false), the rest of this method may run on a thread-pool
            // thread, including the file write and Process.Start.
            var response = await fetcher.CreateAsync().ConfigureAwait(false);
            if (!response.IsSuccess)
            {
                AddinModule.LoadingIndication.Stop();
                return false;
            }

            // Keeps only the file name from the server-supplied value, without the quotes a server
            // may put around it, so no directory part can steer the write outside My Documents. A
            // null name also ends up here.
            var fileName = Path.GetFileName(response.FileName?.Trim('"'));
            if (string.IsNullOrEmpty(fileName))
            {
                MyLogger.Error("ExcelReportFetcher: response has no usable file name");
                AddinModule.LoadingIndication.Stop();
                return false;
            }

            var pathToDownload = new FileInfo(Path.Combine(MyDocuments, fileName)).MakeUniquePath();
            // WriteAllBytes replaces any file already at the returned path.
            File.WriteAllBytes(pathToDownload, response.Content);
            if (File.Exists(pathToDownload))
            {
                // Open the downloaded file with the default application
                System.Diagnostics.Process.Start(pathToDownload);
            }

            AddinModule.LoadingIndication.Stop();

            return true;
        }

        private async Task<XlsxResult> CreateAsync()
        {
            try
            {
                return await CreateInternalAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                MyLogger.Error(e, "ExcelReportFetcher.CreateAsync " + e.Message);
                return new XlsxResult {IsSuccess = false};
            }
        }

        private async Task<XlsxResult> CreateInternalAsync()
        {
            ServicePointManagerConfiguration.Ensure
                .Tls12();

            using (var client = new HttpClient())
            {
                // Without authentication data no request is sent and the caller gets a failed
                // result.
                var hasAuthenticationData = await client.AddAuthorizationHeaderAsync().ConfigureAwait(false);
                if (!hasAuthenticationData)
                {
                    return new XlsxResult {IsSuccess = false};
                }
                
                var requestUri = GetUrl();
                var response = await client.GetAsync(requestUri).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    return new XlsxResult
                    {
                        IsSuccess = true,
                        Content = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false),
                        FileName = response.Content.Headers.ContentDisposition.FileName
                    };
                }
                else
                {
                    // For a non-success status the reason phrase is logged and the user is told;
                    // the caller then stops the indicator.
                    MyLogger.Error(response.ReasonPhrase);
                    MessageBox.Show("Unexpected response from the server. Please try again.");
                    return new XlsxResult {IsSuccess = false};
                }
            }
        }

        private string GetUrl()
        {
            string server;
            using (var registrySettings = new RibbonRegistrySettings())
            {
                server = registrySettings.GetServer();
            }

            var query = new NameValueCollection {{"List" + _mode, "true"}};
            // UriBuilder keeps the scheme, host and port of the server setting and replaces its
            // path and query, giving /api/workbooks/{id}/export with the List flag.
            var uri = new UriBuilder(server)
            {
                Path = "/api/workbooks/" + _workbookId + "/export",
                Query = query.ToString(true)
            };

            return uri.ToString();
        }

        private static readonly NLog.Logger MyLogger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Carries the downloaded bytes, the header file name and a success flag; failed results
        /// set only IsSuccess.
        /// </summary>
        private class XlsxResult
        {
            public byte[] Content { get; set; }
            public string FileName { get; set; }
            public bool IsSuccess { get; set; }
        }
    }
}
