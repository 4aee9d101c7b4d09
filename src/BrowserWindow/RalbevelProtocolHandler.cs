using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using DotNetBrowser.Protocols;
using NLog;

namespace BellaTro.Ribbon.BrowserWindow
{
    internal class RalbevelProtocolHandler : IProtocolHandler
    {
        private static readonly Logger MyLogger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// One empty 200 response reused for every request.
        /// </summary>
        private static readonly UrlResponse EmptyResponse = new UrlResponse(new byte[0], HttpStatusCode.OK, null);

        public IUrlResponse Handle(IUrlRequest request)
        {
            UriParts uriParts = new UriParts(request.Url);
            if (!uriParts.IsValid)
            {
                return EmptyResponse;
            }

            MyLogger.Trace($"{nameof(RalbevelProtocolHandler)}.{nameof(Handle)}: {uriParts}");
            RalbevelProtocolHelper.GotoCell(uriParts.Filename, uriParts.WorksheetName, uriParts.Range);

            return EmptyResponse;
        }

        private class UriParts
        {
            private readonly string[] _parts;

            public UriParts(string uri)
            {
                // Splitting happens before decoding, so an encoded "%2F" inside a sheet name stays
                // within its part instead of adding a segment.
                _parts = uri
                    .Replace("ralbevel://", "")
                    .Split('/')
                    .Select(HttpUtility.UrlDecode)
                    .ToArray();
            }

            public string Filename => _parts[0];
            /// <summary>
            /// "a/b/c/" splits into four parts and "a/b" into two; both are rejected.
            /// </summary>
            public bool IsValid => _parts.Length == 3;
            public string Range => CleanRangeAddress(_parts[2]);
            public string WorksheetName => _parts[1];

            public override string ToString()
            {
                return $"{nameof(Filename)}: {Filename}, {nameof(WorksheetName)}: {WorksheetName}, {nameof(Range)}: {Range}";
            }

            /// <summary>
            /// Cleans up a A1 style address string by removing any non-address content.
            /// </summary>
            /// <param name="s">A1 address string, possibly including extra content.</param>
            /// <returns>A1 address string only.</returns>
            private static string CleanRangeAddress(string s)
            {
                // With IgnorePatternWhitespace the spaces in the pattern are ignored, so it strips
                // a trailing "& more" in any case: "A1:B5 & More" becomes "A1:B5".
                return Regex.Replace(s, @"\s* & \s* more \s*$", "", RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);
            }
        }
    }
}
