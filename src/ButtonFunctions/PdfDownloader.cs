/*
 * Fetches a PDF rendering of a workbook from the server and opens it with the system's default
 * handler. Download records the workbook and raises IsDownloading. GeneratePdf then gets the
 * workbook's id from the session manager and builds a URL from the server address read once in the
 * constructor, the report mode's description and the user's token. It checks the reply's media
 * type before saving the bytes through IO.SaveBytesToFile. Both normal exits clear IsDownloading
 * and the workbook reference, and the result tells whether a PDF was received.
 */
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using BellaTro.Ribbon.ExtensionMethods;
using BellaTro.Ribbon.Session;
using BellaTro.Ribbon.Shared.Functions.Settings;
using BellaTro.Ribbon.Shared.Helpers;
using BellaTro.Ribbon.WorkbookAnalysis;
using System;
using System.Collections.Specialized;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Formatting = Newtonsoft.Json.Formatting;
using Workbook = Microsoft.Office.Interop.Excel.Workbook;

// ReSharper disable LocalizableElement

namespace BellaTro.Ribbon.ButtonFunctions
{
	internal class PdfDownloader
	{
		/// <summary>
		/// The User object is captured when the downloader is created; its Token is read at each
		/// request.
		/// </summary>
		private readonly User _user = AddinModule.CurrentInstance.User;

		private readonly string _baseUrl;

		private readonly SessionManager _sessionManager;
		/// <summary>
		/// Set for the length of a download, so callers can check whether one is under way.
		/// </summary>
		public bool IsDownloading;
		private Workbook _workbook;

		public PdfDownloader(SessionManager sessionManager)
		{
			_sessionManager = sessionManager;
			using (var settings = new RibbonRegistrySettings())
			{
				_baseUrl = settings.GetServer();
			}
		}

		public async Task<bool> Download(PdfReportMode mode, Workbook workbook)
		{
			_workbook = workbook;
			IsDownloading = true;
			return await GeneratePdf(mode);
		}

		private async Task<bool> GeneratePdf(PdfReportMode mode)
		{
			var workbookState = _sessionManager.GetOrCreateWorkbookState(_workbook);
			var workbookId = workbookState.Id;
			

			var query = new NameValueCollection {
				{ "ReportMode", mode.GetEnumDescription() },
				{ "AccessToken", _user.Token }
			};

			var uriBuilder = new UriBuilder(_baseUrl)
			{
				Path = $"/api/workbooks/{workbookId}/pdf/",
				Query = query.ToString(true)
			};
			var pdfUrl = uriBuilder.ToString();

			using (var client = new HttpClient())
			{
				var response = await client.GetAsync(pdfUrl).ConfigureAwait(false);

				// A reply whose media type doesn't end in pdf counts as failure and nothing is
				// saved: application/pdf passes, while application/json or text/html return false.
				if (!Regex.Match(response.Content.Headers.ContentType.MediaType, "pdf$").Success)
				{
					IsDownloading = false;
					_workbook = null;
					return false;
				}

				var responseBytes = await response.Content
				                                  .ReadAsByteArrayAsync()
				                                  .ConfigureAwait(false);

				var path = IO.SaveBytesToFile(GetPdfFileName(response.Content.Headers.ContentDisposition.FileName), responseBytes);

				// Opens the saved file with the program the system associates with it.
				System.Diagnostics.Process.Start(path);
			}

			IsDownloading = false;
			_workbook = null;
			return true;
		}

		/// <summary>
		/// Takes the bare file name from the quoted header value and forces the extension, so
		/// "book.xlsx" becomes book.pdf and a name with no extension gets .pdf added.
		/// </summary>
		private static string GetPdfFileName(string fileName)
		{
			var name = System.IO.Path.GetFileName(fileName?.Trim('"'));
			return System.IO.Path.ChangeExtension(name, ".pdf");
		}
	}
}
