/*
 * Uploads a copy of an open Excel workbook to the configured server, then polls the server for
 * that workbook's analysis status and shows progress in Excel's status bar. TryUploadAsync saves a
 * copy to a temporary file and records its path in _path. UploadAsync reads that path, posts the
 * file as multipart form data, and stores the id from the server's response on the workbook's
 * session state. GetAnalysisStatusAsync then polls with that id once a second until a final status
 * arrives or ten minutes pass. Awaits resume off the UI thread, so every status bar or caption
 * change goes through the add-in's Dispatcher.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using BellaTro.Ribbon.Common;
using BellaTro.Ribbon.ExtensionMethods;
using BellaTro.Ribbon.Session;
using BellaTro.Ribbon.Settings;

namespace BellaTro.Ribbon.Analysis
{
    /// <summary>
    /// The integer the server returns is cast straight to these values, so renumbering them changes
    /// how each response is read.
    /// </summary>
    public enum WorkbookStatus
    {
        Unanalyzed = 0,
        Analyzed = 1,
        Failed = 2,
        Deleted = 3,
        Inactive = 4,
        Queued = 5,
        Processing = 6,
    }

    internal class WorkbookAnalyzer
    {
        private static readonly Logger MyLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Milliseconds to wait between status requests.
        /// </summary>
        private const int PollingDelay = 1000;

        /// <summary>
        /// While the status is one of these, polling continues. Any other value ends the loop,
        /// including a number outside the enum.
        /// </summary>
        private static readonly WorkbookStatus[] WaitingStatuses = new[] {
            WorkbookStatus.Unanalyzed,
            WorkbookStatus.Queued,
            WorkbookStatus.Processing
        };

        /// <summary>
        /// Set by TryUploadAsync before it calls UploadAsync, which opens this file. It is deleted
        /// in TryUploadAsync's finally block.
        /// </summary>
        private string _path;

        /// <summary>
        /// Update the status to Queued or Processing as the workbook state of the given workbook .
        /// </summary>
        /// <returns>Returns the status after the updating.</returns>
        public async Task<WorkbookStatus> GetAnalysisStatusAsync(Workbook workbook)
        {
            // Status message, when there has been no response from the server yet.
            const string queued = "Queued…";

            AddinModule.CurrentInstance.Dispatcher.Invoke(() => AddinModule.CurrentInstance.ExcelApp.StatusBar = queued);

            WorkbookState workbookState = AddinModule.CurrentInstance.SessionManager.GetOrCreateWorkbookState(workbook);
            string id = workbookState.Id;
            // Starting at a waiting status makes the loop run at least once.
            var result = WorkbookStatus.Unanalyzed;
            var sw = Stopwatch.StartNew();
            // 600000 ms is a ten-minute cap. On timeout the last status is returned, which is
            // still a waiting one.
            while (WaitingStatuses.Contains(result) && sw.ElapsedMilliseconds < 600000)
            {
                using (var client = new HttpClient())
                {
                    // If no authorization header can be added, the status bar is reset and the
                    // method returns Failed without polling again.
                    var userIsLoggedIn = await client.AddAuthorizationHeaderAsync().ConfigureAwait(false);
                    if (!userIsLoggedIn)
                    {
                        AddinModule.CurrentInstance.Dispatcher.Invoke(() => AddinModule.CurrentInstance.ExcelApp.StatusBar = "Ready");
                        return WorkbookStatus.Failed;
                    }
                    // Setting Path replaces any path that is part of the server setting.
                    string url = new UriBuilder(GetBaseUrl()) { Path = "/api/workbooks/" + id + "/status" }.ToString();
                    HttpResponseMessage response = await client.GetAsync(url).ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        string resultString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        int resultInt;
                        // The body may be a bare integer or a JSON object. For example, "1" parses
                        // directly to Analyzed, while {"Status":5} is deserialized and gives
                        // Queued.
                        if (!int.TryParse(resultString, out resultInt))
                        {
                            try
                            {
                                resultInt = JsonConvert.DeserializeObject<WorkbookStatusInfo>(resultString).Status;
                            }
                            catch
                            {
                                // An unreadable body counts as 0, Unanalyzed, so polling goes on.
                                resultInt = 0;
                            }
                        }
                        // Enum.ToObject does not check that the number is defined. A value such as
                        // 9 is not in WaitingStatuses, so it stops the loop.
                        result = (WorkbookStatus)Enum.ToObject(typeof(WorkbookStatus), resultInt);
                        // Every status except Queued shows "Analyzing…", even a final one, until
                        // "Ready" replaces it after the loop.
                        string resultMessage = result == WorkbookStatus.Queued ? queued : "Analyzing…";
                        AddinModule.CurrentInstance.Dispatcher.Invoke(() => {
                            AddinModule.CurrentInstance.ExcelApp.StatusBar = resultMessage;
                            AddinModule.CurrentInstance.LoadingIndication.UpdateCaption(resultMessage);
                        });
                    }
                    else
                    {
                        // A non-success HTTP response is treated as still waiting.
                        result = WorkbookStatus.Unanalyzed;
                    }
                }
                // The delay also runs after a final status arrives, before the loop condition is
                // checked again.
                await Task.Delay(PollingDelay).ConfigureAwait(false);
            }

            AddinModule.CurrentInstance.Dispatcher.Invoke(() => AddinModule.CurrentInstance.ExcelApp.StatusBar = "Ready");
            return result;
        }

        public async Task<bool> TryUploadAsync(Workbook workbook)
        {
            AddinModule.CurrentInstance.Dispatcher.Invoke(() => AddinModule.CurrentInstance.ExcelApp.StatusBar = "Uploading…");
            // A GUID file name with the workbook's own extension keeps temporary copies from
            // colliding.
            _path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), string.Format("{0}{1}", Guid.NewGuid(), workbook.GetExtension()));

            try
            {
                // SaveCopyAs writes the copy and leaves the open workbook's file name unchanged.
                workbook.SaveCopyAs(_path);
                return await UploadAsync(workbook).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Any exception from saving or uploading is logged and reported as false.
                MyLogger.Error(e, "WorkbookAnalyzer.TryUploadAsync: " + e.Message);
                return false;
            }
            finally
            {
                // The temporary copy is removed whether the upload succeeded or failed.
                File.Delete(_path);
                AddinModule.CurrentInstance.Dispatcher.Invoke(() => AddinModule.CurrentInstance.ExcelApp.StatusBar = "Ready");
            }
        }

        /// <summary>
        /// Reads the server base URL from registry settings on each call.
        /// </summary>
        private static string GetBaseUrl()
        {
            using (var settings = new RibbonRegistrySettings())
            {
                return settings.GetServer();
            }
        }

        /// <summary>
        /// Sends the file under the form field "workbook", using the workbook's name with its
        /// extension as the file name.
        /// </summary>
        private static MultipartFormDataContent GetRequestData(Workbook workbook, string path)
        {
            return new MultipartFormDataContent
            {
                { new StreamContent(new FileStream(path, FileMode.Open, FileAccess.Read)), "workbook", workbook.NameWithExtension() }
            };
        }

        private async Task<bool> UploadAsync(Workbook workbook)
        {
            ServicePointManagerConfiguration.Ensure.Tls12();
            using (var client = new HttpClient())
            {
                var userIsLoggedIn = await client.AddAuthorizationHeaderAsync().ConfigureAwait(false);
                if (!userIsLoggedIn)
                {
                    return false;
                }
                MultipartFormDataContent requestData = GetRequestData(workbook, _path);
                string url = new UriBuilder(GetBaseUrl()) { Path = "/api/workbooks" }.ToString();
                var responseMessage = await client.PostAsync(url, requestData).ConfigureAwait(false);

                // A failed upload shows a message box and logs the user out before returning
                // false.
                if (!responseMessage.IsSuccessStatusCode)
                {
                    MyLogger.Error(responseMessage.ReasonPhrase);
                    AddinModule.CurrentInstance.Dispatcher.Invoke(() => MessageBox.Show("Unexpected response from the server. Please try again."));
                    AddinModule.CurrentInstance.UserManager.Logout(true, null);
                    return false;
                }
                string responseString = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                JObject result;
                try
                {
                    // If the body is not JSON, the error is logged and false is returned, leaving
                    // the stored id unchanged.
                    result = JObject.Parse(responseString);
                }
                catch (Exception e)
                {
                    MyLogger.Error(e);
                    return false;
                }
                WorkbookState workbookState = AddinModule.CurrentInstance.SessionManager.GetOrCreateWorkbookState(workbook);
                // This id is what GetAnalysisStatusAsync polls with. A response without "id"
                // throws here, and TryUploadAsync catches that and returns false.
                workbookState.Id = result.GetValue("id").ToString();
                return true;
            }
        }

        /// <summary>
        /// Shape of a JSON status response. Only Status is read.
        /// </summary>
        private class WorkbookStatusInfo
        {
            public string AnalysisFailedReason { get; set; }
            public int Status { get; set; }
        }
    }
}
