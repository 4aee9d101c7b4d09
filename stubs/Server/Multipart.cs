// Part of the server stand-in: reads one part of a multipart/form-data request body.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace BellaTro.Server
{
    internal static class Multipart
    {
        /// <summary>The file name and bytes of the part with this name; null when there is none.</summary>
        public static Tuple<string, byte[]> Find(HttpListenerRequest request, string name)
        {
            var boundary = Regex.Match(request.ContentType ?? "", @"boundary=""?([^"";]+)""?").Groups[1].Value;
            if (boundary == "") return null;
            byte[] body;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }
            var text = Encoding.GetEncoding("ISO-8859-1").GetString(body);
            foreach (var part in text.Split(new[] { "--" + boundary }, StringSplitOptions.None))
            {
                int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headerEnd < 0) continue;
                var headers = part.Substring(0, headerEnd);
                var disposition = Regex.Match(headers, @"name=""?([^"";\r\n]+)""?(?:.*?filename=""?([^"";\r\n]+)""?)?", RegexOptions.IgnoreCase);
                if (!disposition.Success || disposition.Groups[1].Value != name) continue;
                var content = part.Substring(headerEnd + 4);
                if (content.EndsWith("\r\n")) content = content.Substring(0, content.Length - 2);
                return Tuple.Create(disposition.Groups[2].Success ? disposition.Groups[2].Value : name, Encoding.GetEncoding("ISO-8859-1").GetBytes(content));
            }
            return null;
        }
    }
}
