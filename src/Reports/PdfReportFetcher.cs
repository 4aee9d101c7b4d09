/*
 * Downloads a PDF report of the current workbook from the configured server and opens it with the
 * program the shell associates with it. DownloadPdf shows a loading indication on the ribbon
 * button, runs a fresh fetcher instance, and reports failure in a message box sent through the
 * dispatcher. The fetcher builds the URL from the server base, the workbook's state id and the
 * report mode, then sends an authorized GET. It accepts only a success response whose media type
 * ends in pdf. The file is saved in the user's Documents folder under the name taken from
 * Content-Disposition.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using NLog;
using BellaTro.Ribbon.Common;
using BellaTro.Ribbon.ExtensionMethods;
using BellaTro.Ribbon.Session;
using BellaTro.Ribbon.Settings;
using Application = Microsoft.Office.Interop.Excel.Application;

namespace BellaTro.Ribbon.Reports
{
    internal class PdfReportFetcher
    {
        private readonly string _myDocuments = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        /// <summary>
        /// Captured once from the current add-in instance when the type is initialised.
        /// </summary>
        private static readonly AddinModule AddinModule = AddinModule.CurrentInstance;
        private static readonly Logger MyLogger = LogManager.GetCurrentClassLogger();
        private Workbook _workbook;

        public bool IsDownloading;

        private PdfReportFetcher() { }

        public static async Task<bool> DownloadPdf(AddinExpress.MSO.ADXRibbonButton button, PdfReportMode reportMode)
        {
            MyLogger.Trace($"DownloadPdf button ={button} reportMode={reportMode}");
            var workbook = AddinModule.SessionManager.CurrentWorkbook;
            // Without a current workbook, no indication or message is shown and false is returned.
            if (workbook == null) return false;

            AddinModule.LoadingIndication.Start(button, "Downloading...");
            // ConfigureAwait(false) lets the rest of the method run off the calling thread, which
            // is why the message box is sent through the dispatcher.
            var success = await new PdfReportFetcher().DownloadAsync(reportMode, workbook).ConfigureAwait(false);
            if (!success)
            {
                AddinModule.Dispatcher.Invoke(() => MessageBox.Show(
                    "Something went wrong and the PDF could not be created. Please contact Fenravio at support@fenravio.example if the problem persists."));
            }

            AddinModule.LoadingIndication.Stop();
            return success;
        }

        private string BuildPdfUrl(PdfReportMode mode)
        {
            // The workbook's session state supplies the id used in the path; a workbook with no
            // state yet gets one here.
            var workbookState = AddinModule.SessionManager.GetOrCreateWorkbookState(_workbook);

            var id = workbookState.Id;

            // Path replaces any path in the base URL. Example: with id 42, the URL is the server
            // base with path /api/workbooks/42/pdf/ and a query whose ReportMode is the mode's
            // description.
            var urlBuilder = new UriBuilder(GetBaseUrl())
            {
                Path = $"/api/workbooks/{id}/pdf/",
                Query = new NameValueCollection()
                {
                    {"ReportMode", mode.GetEnumDescription()}
                }.ToString(true)
            };

            return urlBuilder.ToString();
        }

        private async Task<bool> DownloadAsync(PdfReportMode mode, Workbook workbook)
        {
            _workbook = workbook;
            IsDownloading = true;
            try
            {
                // Any exception from building the URL, sending the request or writing the file is
                // logged and reported as false.
                return await GeneratePdf(mode).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                MyLogger.Error(e, "PdfReportFetcher.DownloadAsync " + e.Message);
                return false;
            }
        }

        private async Task<bool> GeneratePdf(PdfReportMode mode)
        {
            var pdfUrl = BuildPdfUrl(mode);
            var pdfResult = await GetFileFromServerAsync(pdfUrl).ConfigureAwait(false);
            if (!pdfResult.IsSuccess) return false;
            
            var fileName = GetLocalFileName(pdfResult.FileName);
            if (string.IsNullOrWhiteSpace(fileName)) return false;

            var path = new FileInfo(Path.Combine(_myDocuments, fileName)).MakeUniquePath();
            File.WriteAllBytes(path, pdfResult.Content);
            // The saved file is opened through the shell, which picks the program by extension;
            // this is why GetLocalFileName enforces .pdf.
            Process.Start(path);

            IsDownloading = false;
            _workbook = null;
            return true;
        }

        private static string GetLocalFileName(string serverFileName)
        {
            if (string.IsNullOrWhiteSpace(serverFileName)) return null;

            // Spaces and surrounding quotes are trimmed first, then GetFileName keeps only the
            // last path segment. Example: the header value "reports/q1" becomes q1, and then
            // q1.pdf after the extension check.
            var fileName = Path.GetFileName(serverFileName.Trim().Trim('"'));
            if (string.IsNullOrWhiteSpace(fileName)) return null;

            // The comparison ignores case, so Report.PDF is kept as it is.
            if (!string.Equals(Path.GetExtension(fileName), ".pdf", StringComparison.OrdinalIgnoreCase))
            {
                fileName += ".pdf";
            }

            return fileName;
        }

        private static string GetBaseUrl()
        {
            // The registry settings object is disposed as soon as the server value has been read.
            using (var registrySettings = new RibbonRegistrySettings())
            {
                return registrySettings.GetServer();
            }
        }

        private class PdfResult
        {
            public byte[] Content { get; set; }
            public string FileName { get; set; }
            public bool IsSuccess { get; set; }
        }

        private static async Task<PdfResult> GetFileFromServerAsync(string pdfUrl)
        {
            ServicePointManagerConfiguration.Ensure.Tls12();

            using (var client = new HttpClient())
            {
                // Add challenge header
                if (!await HttpClientExtensions.AddAuthorizationHeaderAsync(client).ConfigureAwait(false))
                {
                    // Handle challenge request failure
                    return new PdfResult() { IsSuccess = false };
                }

                // Start pdf check request
                var response = await client.GetAsync(pdfUrl).ConfigureAwait(false);

                // Validate a pdf is returned
                if (response.IsSuccessStatusCode && 
                    response.Content.Headers.ContentType.MediaType.EndsWith("pdf", 
                        StringComparison.OrdinalIgnoreCase))
                {
                    // Reached only for a success status whose media type ends in pdf, so an error
                    // page returned with a success code is rejected. The file name comes from
                    // Content-Disposition and may be null, which GeneratePdf treats as failure.
                    return new PdfResult()
                    {
                        IsSuccess = true,
                        FileName = response.Content.Headers.ContentDisposition.FileName,
                        Content = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false)
                    };
                }
                else
                {
                    // Something went wrong
                    return new PdfResult() {IsSuccess = false};
                }
            }
        }
    }
}
