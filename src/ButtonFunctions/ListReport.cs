/*
 * Downloads a workbook export from the configured server and writes it to a local file. The
 * constructor fixes the query: the user's access token plus a List flag named after the mode.
 * GetUrl joins that query to the server address from the ribbon registry settings and the
 * workbook's export path. CreateAsync fetches that URL, takes the file name from the reply's
 * Content-Disposition header, hands the bytes to IO.SaveBytesToFile and returns the path it gives
 * back.
 */
using BellaTro.Ribbon.ExtensionMethods;
using BellaTro.Ribbon.Shared.Functions.Settings;
using BellaTro.Ribbon.Shared.Helpers;
using BellaTro.Ribbon.WorkbookAnalysis;
using System;
using System.Collections.Specialized;
using System.Net.Http;
using System.Threading.Tasks;
using Formatting = Newtonsoft.Json.Formatting;

namespace BellaTro.Ribbon.ButtonFunctions
{
    public class ListReport
    {
        /// <summary>
        /// Built once in the constructor, so the token sent is the one read there, even if the
        /// user's token changes before CreateAsync runs.
        /// </summary>
        private readonly NameValueCollection _query;
        private readonly string _workbookId;

        public ListReport(string mode, string workbookId)
        {
            _workbookId = workbookId;
            // The mode becomes part of the key: a mode of "Sheets" yields the pair
            // ListSheets=true.
            _query = new NameValueCollection {
                { "AccessToken", AddinModule.CurrentInstance.User.Token },
                { $"List{mode}", "true" }
            };

        }

        public async Task<string> CreateAsync()
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(GetUrl()).ConfigureAwait(false);
                // An error reply (an expired token, say) throws with its status; it is no report.
                response.EnsureSuccessStatusCode();

                var responseBytes = await response.Content
                                                  .ReadAsByteArrayAsync()
                                                  .ConfigureAwait(false);

                var fileName = GetFileNamePart(response.Content.Headers.ContentDisposition.FileName);
				var reportPath = IO.SaveBytesToFile(fileName, responseBytes);
                return reportPath;
            }
        }

        /// <summary>
        /// Strips surrounding quotes and any directory part, so a quoted header name such as
        /// "exports\report.xlsx" becomes report.xlsx; a null name stays null.
        /// </summary>
        private static string GetFileNamePart(string fileName)
        {
            return System.IO.Path.GetFileName(fileName?.Trim('"'));
        }

        private string GetUrl()
        {
            using (var settings = new RibbonRegistrySettings())
            {
                var server = settings.GetServer();
                // Only Path and Query are replaced; scheme, host and port come from the stored
                // server value.
                var uriBuilder = new UriBuilder(server)
                {
                    Path = $"/api/workbooks/{_workbookId}/export",
                    Query = _query.ToString(true)
                };
                return uriBuilder.ToString();
            }
        }
    }
}
