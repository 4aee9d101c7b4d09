/*
 * Fetches a PDF report for a workbook from the configured server, saves it locally and opens it.
 * Download records the workbook and blocks the calling thread while GeneratePdf runs on the thread
 * pool, bounded by the session timeout. GeneratePdf looks up the workbook's server id through the
 * session manager and requests the PDF. It checks that the reply is a PDF, opens it in the shell's
 * default program and then raises PdfReady. IsDownloading marks a download in progress.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;
using System.Collections.Specialized;
using System.Threading.Tasks;
using BellaTro.Ribbon.Shared.Functions.Settings;
using BellaTro.Ribbon.ExtensionMethods;
using BellaTro.Ribbon.Session;
using System.Net.Http;
using System.Text.RegularExpressions;
using BellaTro.Ribbon.Shared.Helpers;
using BellaTro.Ribbon.ButtonFunctions;

namespace BellaTro.Ribbon {
    internal class PdfDownloader {
        private readonly string _baseUrl;
        private readonly SessionManager _sessionManager;
        private Excel.Workbook _workbook;
        public delegate void PdfReadyHandler();
        public bool IsDownloading;

        /// <summary>
        /// The user object is taken from the add-in instance when the downloader is built, and its
        /// token is read at each GeneratePdf call.
        /// </summary>
        private User _user = AddinModule.CurrentInstance._user;

        public PdfDownloader(SessionManager sessionManager) {
            _sessionManager = sessionManager;

            using (var registrySettings = new RibbonRegistrySettings()) {
                _baseUrl = registrySettings.GetServer();
            }
        }

        public void Download(PdfReportMode mode, Excel.Workbook workbook) {
            _workbook = workbook;
            IsDownloading = true;
            // Waits for the whole download; its error reaches the caller, and the downloader is free again.
            try {
                // If the timeout passes first, Wait returns without an error and the flag is
                // cleared while the task may still be running.
                Task.Run(() => GeneratePdf(mode)).Wait(Shared.Functions.SessionController.Timeout);
            } finally {
                IsDownloading = false;
            }
        }

        public event PdfReadyHandler PdfReady;

        private async Task GeneratePdf(PdfReportMode mode) {
            var workbookState = _sessionManager.GetOrCreateWorkbookState(_workbook);
            var workbookId = workbookState.Id;

            var query = new NameValueCollection {
                {"ReportMode", mode.GetEnumDescription()},
                {"AccessToken", _user.Token }
            };

            var pdfUrl = new UriBuilder(_baseUrl) {
                Path = $"/api/workbooks/{workbookId}/pdf/",
                Query = query.ToString(true)
            }.ToString();

            using (var client = new HttpClient()) {
                var response = await client.GetAsync(pdfUrl);

                // Only a media type ending in pdf passes, such as application/pdf, so an HTML or
                // JSON reply throws before anything is saved.
                if (!Regex.Match(response.Content.Headers.ContentType.MediaType, "pdf$").Success) {
                    throw new System.ArgumentException("Error: the PDF is not received by the application");
                }

                var responseBytes = await response.Content.ReadAsByteArrayAsync();
                var fileName = System.IO.Path.GetFileName(response.Content.Headers.ContentDisposition.FileName.Trim('"'));
                var path = IO.SaveBytesToFile(fileName, responseBytes);

                var startService = new StartService();
                startService.StartProcess(path);
                IsDownloading = false;
                _workbook = null;
                // Raised only after the file has been started, so a failure at any earlier step
                // leaves the event unraised.
                PdfReady();
            }
        }
    }
}
