using System;
using System.Collections.Specialized;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using BellaTro.Ribbon.ExtensionMethods;
using BellaTro.Ribbon.Shared.Functions.Settings;
using BellaTro.Ribbon.Shared.Helpers;
using System.Threading.Tasks;

namespace BellaTro.Ribbon.Shared.Functions.ListAnalysis
{
    // This class is the handler implementing the http request and handling the response. Afterwards, the Excel file is opened.
    internal class ListAnalysisHandler
    {
        private readonly string _baseUrl;

        public ListAnalysisHandler(string token, string mode, string workbookId, IDialogService dialogService, IStartService startService)
        {
            using (RibbonRegistrySettings settings = new RibbonRegistrySettings())
            {
                this._baseUrl = settings.GetServer();
            }
            DialogService = dialogService;
            StartService = startService;
            // The constructor blocks for at most 60 seconds; after that it returns with Success
            // still false while the request may keep running in the background.
            Task.Run(() => GenerateListAnalysis(token, mode, workbookId)).Wait(SessionController.Timeout);
        }

        /// <summary>
        /// Generates the ListAnalysis after user gives permission to download the Formula overview.
        /// </summary>
        private async Task GenerateListAnalysis(string token, string mode, string workbookId)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    // Only a null workbook id is checked; if it is null, the request still
                    // continues and the id appears as an empty segment in the path.
                    Assert.IsTrue("Error: no workbook could be found", workbookId != null);
                    Assert.IsTrue("Error: the user is not authenticated", token != null);
                    // Assert is expected to throw, but the explicit return keeps a null token from
                    // reaching the Contains call below.
                    if (token == null) return; // Propagate null token error; can happen when called internally (by list analysis button)
                    Assert.IsTrue("Error: mode is set to null", mode != null);
                    if (null == mode) return; // Propagate null mode error; can happen when called internally
                    Assert.IsTrue("Error: the authentication token should not contain white space characters", !token.Contains(" "));
                
                    // The access token is sent as a query parameter rather than as a header.
                    NameValueCollection query = new NameValueCollection { { "AccessToken", token }};
                    switch (mode)
                    {
                        case "Formulas":
                            query.Add("ListUniqueFormulas", "true");
                            break;
                        case "Risks":
                            query.Add("ListRisks", "true");
                            break;
                        default:
                            // Only "Formulas" and "Risks" are accepted; any other mode ends in the
                            // catch below with this message shown to the user.
                            throw new ArgumentException("Error: this type of report is not available");
                    }

                    // Path replaces any path in the configured server address, so the server
                    // setting contributes only scheme, host and port.
                    var uriBuilder = new UriBuilder(_baseUrl) { Path = $"/api/workbooks/{workbookId}/export/", Query = query.ToString(true) };
                    string uri = uriBuilder.ToString();
                
                    SessionController.CheckForInternetConnection();
                    var response = await client.GetAsync(uri);

                    // A response without a Content-Type header throws a NullReferenceException,
                    // which the filter below does not catch.
                    var contentType = response.Content.Headers.ContentType.MediaType;
                    // The pattern accepts either a forward slash or a backslash and must match at
                    // the end of the string, so a media type with trailing parameters is rejected.
                    if (!Regex.Match(contentType, "application[/\\\\]vnd.openxmlformats-officedocument.spreadsheetml.sheet$").Success) // Validate whether answer can be opened with Excel
                        throw new ArgumentException("Error: the Excel file is not received by the application", $"The received answer is of the type {contentType}");

                    byte[] responseBytes = await response.Content.ReadAsByteArrayAsync();
                    // When the server sends no Content-Disposition header, this line throws before
                    // the file name is used.
                    string path = IO.SaveBytesToFile(GetExportFileName(response.Content.Headers.ContentDisposition.FileName), responseBytes);
                    Assert.IsTrue("Error: the Excel file is not saved", File.Exists(path));

                    // The file is not opened here; the action is stored so the UI side can start
                    // it after the worker completes.
                    SessionController.StartProcessAction = () => //Then open the file
                    {
                        StartService.StartProcess(path);
                    };
                    this.Success = true;
                }
            }
            catch (Exception exception) when (exception is ArgumentException ||  // Known errors in the application that requires some feedback in a dialog (ArguementException), API error
                                              exception is AggregateException || 
                                              exception is UriFormatException)
            {
                // Other exception types are not caught here and end up in the task returned by
                // Task.Run.
                DialogService.ShowMessage(exception.Message);
            }
        }

        // Keeps only the file name part of the server-supplied name and makes sure it is opened as an Excel workbook
        private static string GetExportFileName(string fileName)
        {
            if (fileName == null) return null;
            // Trimming quotes and keeping only the file name stops a server-supplied path such as
            // "..\x.xlsx" from leaving the save folder.
            string name = Path.GetFileName(fileName.Trim('"'));
            // Example: "report.csv" becomes "report.xlsx", and "Report.XLSX" is kept unchanged.
            return string.Equals(Path.GetExtension(name), ".xlsx", StringComparison.OrdinalIgnoreCase) ? name : Path.ChangeExtension(name, ".xlsx");
        }

        public bool Success { get; set; }
        private IDialogService DialogService { get;  }
        private IStartService StartService { get; }

    }
}
