/*
 * Builds a query string from a NameValueCollection, with URL encoding of keys and values as an
 * option.
 */
using System.Collections.Specialized;
using System.Text;
using System.Web;

namespace BellaTro.Ribbon.ExtensionMethods
{
    internal static class NameValueCollectionExtensions
    {
        /// <summary>
        /// Each key is written as "key=value" and pairs are joined with '&amp;'. A null key gives
        /// no "key=" prefix, and a key with no values gives just "key=". A key with several values
        /// repeats itself, so a=1 plus b=[x,y] gives "a=1&amp;b=x&amp;b=y". With encoding on, "a b"
        /// becomes "a+b". The extra bool parameter keeps calls to this method apart from
        /// object.ToString().
        /// </summary>
        public static string ToString(this NameValueCollection query, bool urlEncoded)
        {
            if (query.Count == 0)
            {
                return "";
            }

            var sb = new StringBuilder();

            for (var i = 0; i < query.Count; i++)
            {
                string key = query.GetKey(i);
                if(urlEncoded)
                {
                    key = HttpUtility.UrlEncode(key);
                }
                string prefix = key != null ? key + "=" : "";
                string[] values = query.GetValues(i) ?? new string[0];
                // The separator goes before every entry after the first, so the result never
                // starts or ends with '&'.
                if (sb.Length > 0)
                {
                    sb.Append('&');
                }
                string v;

                switch (values.Length)
                {
                    case 1:
                        sb.Append(prefix);
                        v = values[0];
                        if(urlEncoded)
                        {
                            v = HttpUtility.UrlEncode(v);
                        }
                        sb.Append(v);
                        break;

                    case 0:
                        sb.Append(prefix);
                        break;

                    default:
                        for (var j = 0; j < values.Length; j++)
                        {
                            if (j > 0)
                            {
                                sb.Append('&');
                            }
                            sb.Append(prefix);
                            v = values[j];
                            if(urlEncoded)
                            {
                                v = HttpUtility.UrlEncode(v);

                            }
                            sb.Append(v);
                        }
                        break;
                }
            }

            return sb.ToString();
        }
    }
}
