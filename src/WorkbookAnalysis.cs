/*
 * Uploads a copy of an open Excel workbook to a server and then polls the server until it reports
 * the outcome of its analysis. TryUploadAsync saves the copy to a temporary file. UploadAsync
 * posts that file and stores the id the server returns on the workbook's session state.
 * SucceededAsync reads that id and polls the status endpoint once per second. The temporary path
 * is passed from TryUploadAsync to UploadAsync through a field. Both public methods show progress
 * in Excel's status bar through the add-in dispatcher and then set it back to "Ready".
 */
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json.Linq;
using BellaTro.Ribbon.ExtensionMethods;
using BellaTro.Ribbon.Session;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using BellaTro.Ribbon.Shared.Functions.Settings;

namespace BellaTro.Ribbon
{
    internal class WorkbookAnalysis
    {
        private readonly SessionManager _sessionManager;

        private User _user;

        /// <summary>
        /// The server base address is read once from the registry settings in the constructor.
        /// </summary>
        private readonly string _url;

        /// <summary>
        /// Each TryUploadAsync call sets this anew, and UploadAsync reads it.
        /// </summary>
        private string _path;

        /// <summary>
        /// Milliseconds to wait after each status request.
        /// </summary>
        private const int PollingDelay = 1000;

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
            // Set statusbar to analyzing
            AddinModule.CurrentInstance.Dispatcher.Invoke(() => AddinModule.CurrentInstance.ExcelApp.StatusBar = "Analyzing...");

            // Poll the status
            var sessionWorkbook = _sessionManager.GetOrCreateWorkbookState(workbook);
            // This is the id that UploadAsync stored on this workbook's session state.
            var id = sessionWorkbook.Id;
            var result = string.Empty;

            var start = DateTime.Now;
            // An empty result means there is no final answer yet, so the loop ends only on a
            // non-"0" success reply or on the time limit.
            while (result == string.Empty)
            {
                var elapsedTime = DateTime.Now - start;

                // Cancel after 10 minutes
                if (elapsedTime.TotalMinutes >= 10)
                {
                    // On timeout the result stays empty, so the method returns false.
                    break;
                }
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("Authorization", $"bearer {_user.Token}");

                    // Setting Path replaces any path in the configured server URL and keeps its
                    // scheme, host and port.
                    var urlBuilder = new UriBuilder(_url)
                    {
                        Path = $"/api/workbooks/{id}/status"
                    };

                    var response = await client.GetAsync(urlBuilder.ToString()).ConfigureAwait(true);
                    var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(true);

                    // If the result is 0 the analysis is still ongoing, otherwise it has finished. An
                    // error reply says nothing of the analysis, so polling goes on.
                    result = response.IsSuccessStatusCode && !"0".Equals(responseString) ? responseString : string.Empty;
                }
                await Task.Delay(PollingDelay).ConfigureAwait(true);
            }

            // Set statusbar back to ready
            AddinModule.CurrentInstance.Dispatcher.Invoke(() => AddinModule.CurrentInstance.ExcelApp.StatusBar = "Ready");

            // Only "1" counts as success, so any other final reply, such as "2", returns false.
            return result == "1";
        }

        public async Task TryUploadAsync(Workbook workbook)
        {
            // Set statusbar to waiting
            AddinModule.CurrentInstance.Dispatcher.Invoke(() => AddinModule.CurrentInstance.ExcelApp.StatusBar = "Uploading...");

            // The file gets a new GUID as its name plus the workbook's own extension, e.g.
            // "<guid>.xlsx" in the user's temp folder.
            _path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}{workbook.GetExtension()}");

            try
            { 
                workbook.SaveCopyAs(_path);

                await UploadAsync(workbook).ConfigureAwait(true);
            }
            finally
            {
                // Delete the worbook
                if (File.Exists(_path))
                {
                    // This runs even if saving or uploading throws, so the temporary copy is
                    // removed and the exception still propagates.
                    File.Delete(_path);
                }

                // Set statusbar back to ready
                AddinModule.CurrentInstance.Dispatcher.Invoke(() => AddinModule.CurrentInstance.ExcelApp.StatusBar = "Ready");
            }
        }

        private static MultipartFormDataContent GetRequestData(Workbook workbook, string path)
        {
            // The returned content owns the open file stream, and the part is named "workbook".
            return new MultipartFormDataContent
            {
                {new StreamContent(new FileStream(path, FileMode.Open, FileAccess.Read)), "workbook", workbook.NameWithExtension()}
            };
        }

        private async Task UploadAsync(Workbook workbook)
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("Authorization", $"Bearer {_user.Token}");

                // Reads _path, which TryUploadAsync fills and saves before calling this. Disposing
                // the content closes the file, so TryUploadAsync can delete it.
                using (var requestData = GetRequestData(workbook, _path))
                {
                    var urlBuilder = new UriBuilder(_url)
                    {
                        Path = "/api/workbooks"
                    };

                    var responseMessage = await client.PostAsync(urlBuilder.ToString(), requestData).ConfigureAwait(true);
                    var responseString = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(true);
                    // The reply must be a JSON object; a non-JSON reply makes Parse throw, and the
                    // status code is not checked first.
                    var result = JObject.Parse(responseString);


                    // The state is looked up through the add-in instance's session manager rather
                    // than the one passed to the constructor.
                    var sessionManager = AddinModule.CurrentInstance._sessionManager;
                    var sessionWorkbook = sessionManager.GetOrCreateWorkbookState(workbook);
                    // SucceededAsync uses this id in its status URL.
                    sessionWorkbook.Id = result.GetValue("id").ToString();
                }
            }
        }

    }
}
