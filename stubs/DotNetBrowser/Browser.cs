// Stand-in for DotNetBrowser, a renderer that is not rebuilt here: a Browser "loads" a URL with
// an HTTP GET (or through the IProtocolHandler registered for its scheme) and reports what came
// back; WinFormsBrowserView shows that text, the page's links and an address box.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DotNetBrowser.Protocols;

namespace DotNetBrowser
{
    public enum StorageType { MEMORY, DISK }

    public enum BrowserType { HEAVYWEIGHT, LIGHTWEIGHT }

    public class BrowserContextParams
    {
        /// <summary>The stand-in keeps nothing on disk, so the data folder is not used.</summary>
        public BrowserContextParams(string dataDir)
        {
        }

        public StorageType StorageType { get; set; } = StorageType.DISK;
    }

    public class BrowserContext
    {
        /// <summary>
        /// The parameters, storage type included, are ignored in this stub, which keeps nothing at
        /// all, while DotNetBrowser keeps a context's data in memory or on disk as they say.
        /// </summary>
        public BrowserContext(BrowserContextParams parameters)
        {
        }

        public ProtocolService ProtocolService { get; } = new ProtocolService();
    }

    public class ProtocolService
    {
        private readonly Dictionary<string, IProtocolHandler> _handlers = new Dictionary<string, IProtocolHandler>(StringComparer.OrdinalIgnoreCase);

        public bool Contains(string scheme)
        {
            lock (_handlers) return _handlers.ContainsKey(scheme);
        }

        public void Register(string scheme, IProtocolHandler handler)
        {
            lock (_handlers) _handlers[scheme] = handler;
        }

        internal IProtocolHandler Get(string scheme)
        {
            lock (_handlers) return _handlers.TryGetValue(scheme, out var handler) ? handler : null;
        }
    }

    public static class BrowserPreferences
    {
        internal static string UserAgent { get; private set; }

        public static void SetUserAgent(string userAgent) => UserAgent = userAgent;
    }

    public static class BrowserFactory
    {
        /// <summary>
        /// The type is ignored in this stub, which renders nothing, while DotNetBrowser chooses
        /// heavyweight or lightweight rendering from it.
        /// </summary>
        public static Browser Create(BrowserContext context, BrowserType type) => new Browser(context);
    }

    public class CertificateErrorParams
    {
        internal CertificateErrorParams(string url, SslPolicyErrors errors)
        {
        }
    }

    public class DefaultLoadHandler
    {
        /// <summary>True lets the page load despite the certificate error; by default it does not.</summary>
        public virtual bool OnCertificateError(CertificateErrorParams errorParams) => false;
    }

    public class Browser : IDisposable
    {
        private CancellationTokenSource _loading = new CancellationTokenSource();

        internal Browser(BrowserContext context)
        {
            Context = context;
        }

        /// <summary>Raised after each load with the URL and the text to show.</summary>
        internal event Action<string, string> Loaded;

        public BrowserContext Context { get; }
        public DefaultLoadHandler LoadHandler { get; set; } = new DefaultLoadHandler();

        public void Stop()
        {
            _loading.Cancel();
            _loading = new CancellationTokenSource();
        }

        /// <summary>Starts loading in the background, as Chromium does; Loaded reports the result.</summary>
        public void LoadURL(string url)
        {
            var token = _loading.Token;
            Task.Run(async () =>
            {
                string text;
                try
                {
                    var handler = Context.ProtocolService.Get(url.Substring(0, Math.Max(0, url.IndexOf(':'))));
                    text = handler != null ? Describe(handler.Handle(new UrlRequest(url))) : await GetAsync(url, token);
                }
                catch (Exception e)
                {
                    text = "Could not load the page: " + e.Message;
                }
                if (!token.IsCancellationRequested) Loaded?.Invoke(url, text);
            });
        }

        private static string Describe(IUrlResponse response) =>
            $"{(int)response.StatusCode} {response.StatusCode}\r\n\r\n{Encoding.UTF8.GetString(response.Data)}";

        private async Task<string> GetAsync(string url, CancellationToken token)
        {
            using (var handler = new HttpClientHandler())
            using (var client = new HttpClient(handler))
            {
                handler.ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) =>
                    errors == SslPolicyErrors.None || LoadHandler.OnCertificateError(new CertificateErrorParams(url, errors));
                if (BrowserPreferences.UserAgent != null) client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", BrowserPreferences.UserAgent);
                var response = await client.GetAsync(url, token).ConfigureAwait(false);
                return $"{(int)response.StatusCode} {response.ReasonPhrase}\r\n\r\n{await response.Content.ReadAsStringAsync().ConfigureAwait(false)}";
            }
        }

        public void Dispose() => _loading.Cancel();
    }
}

namespace DotNetBrowser.Protocols
{
    public interface IUrlRequest
    {
        string Url { get; }
    }

    public interface IUrlResponse
    {
        byte[] Data { get; }
        HttpStatusCode StatusCode { get; }
    }

    public interface IProtocolHandler
    {
        IUrlResponse Handle(IUrlRequest request);
    }

    internal class UrlRequest : IUrlRequest
    {
        public UrlRequest(string url)
        {
            Url = url;
        }

        public string Url { get; }
    }

    public class UrlResponse : IUrlResponse
    {
        public UrlResponse(byte[] data, HttpStatusCode statusCode, IDictionary<string, string> headers)
        {
            Data = data;
            StatusCode = statusCode;
        }

        public byte[] Data { get; }
        public HttpStatusCode StatusCode { get; }
    }
}
