/*
 * Downloads the translations text from the configured URL and returns it, or returns null when the
 * request does not succeed.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ProMISe.Custom;

namespace ProMISe
{
    public static class TransAPI
    {
        public static async Task<string> GetTranslationsByLocaleAsync()
        {
            // Appending the current time makes the query string differ between calls, so a cached
            // response for an earlier URL will not match.
            HttpResponseMessage response =
                await HttpRequests.GetRequest(Constants.TranslationsUrl + "?version=" + DateTime.Now);

            try
            {
                if (response.IsSuccessStatusCode)
                {
                    Logger.Log("Translations loaded", "GetTranslationsByLocaleAsync");
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (JsonReaderException)
            {
                Logger.Log("Response error while reading content", "GetTranslationsByLocaleAsync");
            }

            // Reached for any non-success status code and after the logged read error.
            return null;
        }
    }
}
