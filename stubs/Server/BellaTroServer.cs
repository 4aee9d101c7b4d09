// Stand-in for the vendor's BellaTro server, on 127.0.0.1: sign-in, workbook upload and analysis
// status, the PDF report and the risks export built from the uploaded workbook, and the dashboard
// page.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;

namespace BellaTro.Server
{
    public class BellaTroServer : IDisposable
    {
        public Accounts Accounts { get; }
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, UploadedWorkbook> _workbooks = new ConcurrentDictionary<string, UploadedWorkbook>();
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bellatro-server-" + Guid.NewGuid().ToString("N"))).FullName;

        public BellaTroServer(Accounts accounts, int port)
        {
            Accounts = accounts;
            Url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Url);
        }

        public string Url { get; }

        /// <summary>An uploaded workbook by its id; null when there is none.</summary>
        public UploadedWorkbook Workbook(string id) => _workbooks.TryGetValue(id, out var workbook) ? workbook : null;

        /// <summary>How long an upload stays Queued, then Processing, before its result.</summary>
        public TimeSpan StepTime { get; set; } = TimeSpan.FromSeconds(1);

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Serve(context));
                }
            });
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var path = request.Url.AbsolutePath;
                Match m;
                if (path == "/" && request.HttpMethod == "HEAD") Send(response, 200, "text/html", new byte[0]);
                else if (path == "/" && request.HttpMethod == "GET") Send(response, 200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(Dashboard()));
                else if (path == "/token" && request.HttpMethod == "POST") SignIn(request, response);
                else if (!path.StartsWith("/api/")) Send(response, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
                else if (!Accounts.IsValid(Bearer(request))) Send(response, 401, "text/plain", Encoding.UTF8.GetBytes("Unauthorized"));
                else if (path == "/api/workbooks" && request.HttpMethod == "POST") Upload(request, response);
                else if ((m = Regex.Match(path, @"^/api/workbooks/([^/]+)/(status|pdf|export)/?$")).Success && _workbooks.TryGetValue(m.Groups[1].Value, out var workbook))
                {
                    if (m.Groups[2].Value == "status") Status(workbook, response);
                    else if (workbook.Status != 1) Send(response, 409, "text/plain", Encoding.UTF8.GetBytes("The workbook has not been analyzed."));
                    else if (m.Groups[2].Value == "pdf")
                        Download(response, "application/pdf", "\"" + workbook.Title + " report.pdf\"", Reports.Pdf(workbook, request.QueryString["ReportMode"]));
                    else
                        Download(response, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "\"Risks_" + Regex.Replace(workbook.Title, @"[^\w.-]", "_") + ".xlsx\"", Reports.RisksWorkbook(workbook));
                }
                else Send(response, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
            }
            catch (Exception e)
            {
                try { Send(response, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message)); } catch (Exception) { }
            }
        }

        private static string Bearer(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"];
            return header != null && header.StartsWith("Bearer ") ? header.Substring(7) : null;
        }

        private void SignIn(HttpListenerRequest request, HttpListenerResponse response)
        {
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            var form = HttpUtility.ParseQueryString(body);
            var token = Accounts.SignIn(form["username"], form["password"]);
            var answer = token == null
                ? (object)new { error = "invalid_grant", error_description = "The user name or password is incorrect." }
                : new { access_token = token, token_type = "bearer", expires_in = Accounts.TokenLifetime };
            Send(response, token == null ? 400 : 200, "application/json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer)));
        }

        /// <summary>Keeps the multipart part "workbook" and analyzes it in the background.</summary>
        private void Upload(HttpListenerRequest request, HttpListenerResponse response)
        {
            var part = Multipart.Find(request, "workbook");
            if (part == null)
            {
                Send(response, 400, "text/plain", Encoding.UTF8.GetBytes("No workbook part."));
                return;
            }
            var id = Guid.NewGuid().ToString("N").Substring(0, 12);
            var workbook = new UploadedWorkbook(id, part.Item1, Path.Combine(_folder, id + Path.GetExtension(part.Item1)));
            File.WriteAllBytes(workbook.Path, part.Item2);
            _workbooks[id] = workbook;
            Task.Run(() => workbook.Analyze(StepTime));
            Send(response, 200, "application/json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { id })));
        }

        /// <summary>Analyzed as a bare integer; any other status as a JSON object, with the reason of a failure.</summary>
        private static void Status(UploadedWorkbook workbook, HttpListenerResponse response)
        {
            var status = workbook.Status;
            var body = status == 1
                ? status.ToString()
                : JsonConvert.SerializeObject(new { Status = status, AnalysisFailedReason = workbook.FailedReason });
            Send(response, 200, "application/json", Encoding.UTF8.GetBytes(body));
        }

        private static void Download(HttpListenerResponse response, string type, string fileName, byte[] content)
        {
            response.AddHeader("Content-Disposition", "attachment; filename=" + fileName);
            Send(response, 200, type, content);
        }

        private static void Send(HttpListenerResponse response, int status, string type, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = type;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        /// <summary>Lists the analyzed workbooks with links to their formula cells (ralbevel://).</summary>
        private string Dashboard()
        {
            var html = new StringBuilder("<html><head><title>BellaTro dashboard</title></head><body><h1>BellaTro dashboard</h1>");
            foreach (var workbook in _workbooks.Values.Where(w => w.Status == 1).OrderBy(w => w.Uploaded))
            {
                html.Append($"<h2>{HttpUtility.HtmlEncode(workbook.FileName)} ({workbook.Id})</h2><ul>");
                foreach (var cell in workbook.FormulaCells())
                {
                    var link = "ralbevel://" + string.Join("/", new[] { workbook.FileName, cell.Item1, cell.Item2 }.Select(HttpUtility.UrlEncode));
                    html.Append($"<li><a href=\"{HttpUtility.HtmlAttributeEncode(link)}\">{HttpUtility.HtmlEncode(cell.Item1 + "!" + cell.Item2)}</a> ={HttpUtility.HtmlEncode(cell.Item3)}</li>");
                }
                html.Append("</ul>");
            }
            return html.Append("</body></html>").ToString();
        }
    }
}
