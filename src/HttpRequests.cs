/*
 * Wraps one-shot HTTP calls. Each request builds a fresh client through CreateDefaultClient, with
 * buffer and timeout limits taken from Constants, sends the request and hands back the raw
 * response. Any exception, including a malformed URL or an unreachable server, is logged and
 * turned into a null result, so callers must check for null instead of catching.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

using Newtonsoft.Json;
using System.Text;

using ProMISe.Custom;

namespace ProMISe
{
    public class HttpRequests
    {
        /// <summary>
        /// A new client is created per call, so no client state is shared between requests.
        /// </summary>
        static HttpClient CreateDefaultClient()
        {
            var client = new HttpClient();
            client.MaxResponseContentBufferSize = Constants.MaxResponseContentBufferSize;
            client.Timeout = Constants.Timeout;
            return client;
        }

        /// <summary>
        /// Serializes value with Json.NET into a UTF-8 application/json body. A non-success status
        /// is not thrown, so the caller still gets the response and must inspect its status.
        /// </summary>
        public static async Task<HttpResponseMessage> JsonPostRequest(string url, Object value)
        {
            try
            {
                Logger.Log("Using url: " + url);
                var uri = new Uri(url);
                Logger.Log("A");
                var content = new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");
                Logger.Log("B");
                var response = await CreateDefaultClient().PostAsync(uri, content);
                Logger.Log("B2");
                return response;
            }
            catch (Exception e)
            {
                Logger.Log("POST request failed, or server is unreachable returning null: " + e.Message);
                Logger.Log($"C");
            }
            Logger.Log($"D");
            return null;
        }

        public static async Task<HttpResponseMessage> GetRequest(string url)
        {
            try
            {
                var client = CreateDefaultClient();
                var uri = new Uri(url);
                var response = await client.GetAsync(uri);
                return response;
            }
            catch (Exception)
            {
                Logger.Log("GET request failed, or server is unreachable returning null");
            }
            return null;
        }
    }
}
