/*
 * Adds a bearer token to an HttpClient's default headers, or reports false without touching the
 * client when no user is logged in.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace BellaTro.Ribbon.Common
{
    internal static class HttpClientExtensions
    {
        public static async Task<bool> AddAuthorizationHeaderAsync(this HttpClient client)
        {
            string token = await AddinModule.CurrentInstance.UserManager.GetTokenAsync().ConfigureAwait(false);
            if (string.IsNullOrEmpty(token))
            {
                // User is not logged in.
                return false;
            }

            // Add does not replace an existing Authorization value, so this belongs on a client
            // that has none yet.
            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
            return true;
        }
    }
}
