/*
 * Uploads a saved copy of an Excel workbook to the server and then polls for the result of its
 * analysis. TryUploadAsync writes the copy to a temp file, posts it as multipart form data with
 * the user's bearer token, stores the returned id on the workbook's state, and always deletes the
 * temp file. SucceededAsync reads that id and polls the status endpoint once a second for up to
 * ten minutes, so it should be called after a successful upload. Excel's status bar is updated
 * through the add-in dispatcher.
 */
namespace BellaTro.Ribbon.WorkbookAnalysis
{
    using System;
    using System.IO;
    using System.Net.Http;
    using System.Threading.Tasks;
    using ExtensionMethods;
    using Session;
    using Shared.Functions.Settings;
    using Microsoft.Office.Interop.Excel;
    using Newtonsoft.Json.Linq;

    internal class WorkbookAnalysis
    {
        /// <summary>
        /// Milliseconds to wait after each status request.
        /// </summary>
        private const int PollingDelay = 1000;
        private readonly string _url;
        private readonly User _user;
        private readonly SessionManager _sessionManager;
        /// <summary>
        /// Set by TryUploadAsync and read by UploadAsync for the upload in progress.
        /// </summary>
        private string _path;

        public WorkbookAnalysis(SessionManager sessionManager, User user)
        {
            _sessionManager = sessionManager;
            _user = user;
            using (var settings = new RibbonRegistrySettings())
            {
                _url = settings.GetServer();
            }
        }

        public async Task<bool> SucceededAsync(Workbook workbook)
        {
            AddinModule.CurrentInstance.Dispatcher.Invoke(() => AddinModule.CurrentInstance.ExcelApp.StatusBar = "Analyzing...");
            // The id is read once, before polling starts.
            var workbookState = _sessionManager.GetOrCreateWorkbookState(workbook);
            var id = workbookState.Id;
            string result = string.Empty;
            DateTime start = DateTime.Now;

            while (result == string.Empty)
            {
                TimeSpan elapsedTime = DateTime.Now - start;
                // The ten-minute limit is checked before each request; on timeout result is still
                // empty and the method returns false.
                if (elapsedTime.TotalMinutes >= 10) break;

                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add(@"Authorization", @"bearer " + _user.Token);
                    var url = new UriBuilder(_url)
                    {
                        Path = $@"/api/workbooks/{id}/status"
                    }.ToString();

                    var response = await client.GetAsync(url).ConfigureAwait(false);
                    var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // "0" means still running; any other body ends the loop. An error reply says
                    // nothing of the analysis, so polling goes on.
                    result = response.IsSuccessStatusCode && responseString != @"0" ? responseString : string.Empty;
                }

                // The delay also runs after the request that ends the loop.
                await Task.Delay(PollingDelay).ConfigureAwait(false);
            }
            AddinModule.CurrentInstance.Dispatcher.Invoke(() => AddinModule.CurrentInstance.ExcelApp.StatusBar = "Ready");
            // Only "1" counts as success; any other body that is not "0", for example "2", ends
            // polling and returns false.
            return result == @"1";
        }

        public async Task TryUploadAsync(Workbook workbook)
        {
            AddinModule.CurrentInstance.Dispatcher.Invoke(() => AddinModule.CurrentInstance.ExcelApp.StatusBar ="Uploading...");
            // A random GUID name followed by the workbook's extension keeps concurrent copies
            // apart and keeps the file format recognisable.
            _path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}{workbook.GetExtension()}");
            try
            {
                // SaveCopyAs writes the workbook's current in-memory state to the temp path and
                // leaves the open workbook's own file and path unchanged.
                workbook.SaveCopyAs(_path);
                await UploadAsync(workbook).ConfigureAwait(false);
            }
            finally
            {
                // Runs after a failure as well, so no temp copy is left behind.
                if (File.Exists(_path))
                {
                    File.Delete(_path);
                }
                AddinModule.CurrentInstance.Dispatcher.Invoke(() => AddinModule.CurrentInstance.ExcelApp.StatusBar = "Ready");
            }
        }

        private static MultipartFormDataContent GetRequestData(Workbook workbook, string path)
        {
            // The stream is disposed together with this content by the using in UploadAsync, which
            // closes the temp file before the finally block deletes it.
            return new MultipartFormDataContent
            {
                {
                    new StreamContent(new FileStream(path, FileMode.Open, FileAccess.Read)),
                    @"workbook",
                    workbook.NameWithExtension()
                }
            };
        }

        private async Task UploadAsync(Workbook workbook)
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add(@"Authorization", $@"Bearer {_user.Token}");
                using (var requestData = GetRequestData(workbook, _path))
                {
                    var url = new UriBuilder(_url)
                    {
                        Path = @"/api/workbooks"
                    }.ToString();

                    var responseMessage = await client.PostAsync(url, requestData).ConfigureAwait(false);
                    var responseString = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // The reply must be a JSON object; if it has no "id", GetValue returns null
                    // and the ToString call throws.
                    var result = JObject.Parse(responseString);
                    var sessionManager = AddinModule.CurrentInstance.SessionManager;
                    var workbookState = sessionManager.GetOrCreateWorkbookState(workbook);
                    workbookState.Id = result.GetValue("id").ToString();
                }
            }
        }
    }
}
