/*
 * Downloads a list export for one workbook from the configured server and saves it to a local
 * file. The constructor fixes the access token and the list mode in a query. CreateAsync builds
 * the export URL through GetUrl, requests it, and writes the reply body under the file name the
 * server sends.
 */
using System;
using System.Collections.Specialized;
using System.Net.Http;
using System.Threading.Tasks;
using BellaTro.Ribbon.ExtensionMethods;
using BellaTro.Ribbon.Shared.Functions.Settings;
using BellaTro.Ribbon.Shared.Helpers;

namespace BellaTro.Ribbon {
    public class ListReport {
        private NameValueCollection _query { get; set; }
        private string _workbookId { get; set; }

        /// <summary>
        /// The mode becomes part of the flag's key, so a mode of "Changes" sends ListChanges=true,
        /// and the token is read once, here.
        /// </summary>
        public ListReport(string mode, string workbookId) {
            _workbookId = workbookId;
            _query = new NameValueCollection {
                {"AccessToken", AddinModule.CurrentInstance._user.Token},
                {"List" + mode, "true"}
            };
        }

        public async Task<string> CreateAsync() {
            using (var client = new HttpClient()) {
                var response = await client.GetAsync(GetUrl());
                // An error reply (an expired token, say) throws with its status; it is no report.
                response.EnsureSuccessStatusCode();
                var responseBytes = await response.Content.ReadAsByteArrayAsync();
                // The quotes around the Content-Disposition name are trimmed and any folder part
                // is dropped, so a header name of "..\report.xlsx" is saved as report.xlsx.
                var fileName = System.IO.Path.GetFileName(response.Content.Headers.ContentDisposition.FileName.Trim('"'));
                var reportPath = IO.SaveBytesToFile(fileName, responseBytes);
                return reportPath;
            }
        }

        private string GetUrl() {
            using (var registrySettings = new RibbonRegistrySettings()) {
                var baseUrl = registrySettings.GetServer();
                var uri = new UriBuilder(baseUrl) {
                    Path = $"/api/workbooks/{_workbookId}/export",
                    Query = _query.ToString(true)
                };
                return uri.ToString();
            }
        }
    }
}
