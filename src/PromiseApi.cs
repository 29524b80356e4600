/*
 * Client for the server's app, config, tree and registration endpoints. Each URL is built by
 * appending a path to a base URL fixed at construction from the context's server URL plus a
 * caller-given prefix. Every call goes through the AuthAPI secure GET or JSON POST helpers. The
 * GET methods read the body as a string and return it unparsed. They turn a null response or a
 * non-success status into null, and so does a blank body for the init object and the images. The
 * POST methods either return the raw response or only log its status.
 */
using System.Net.Http;
using System.Threading.Tasks;

using ProMISe.Custom;

using ProMISe.Json;
using System.Collections.Generic;

namespace ProMISe
{
    public class PromiseApi
    {
        readonly AuthAPI authApi;
        readonly string promiseBaseUrl;

        /// <summary>
        /// This is plain concatenation with no separator handling, so every path passed here starts
        /// with '/'.
        /// </summary>
        string GetPromiseUrl(string path)
        {
            return promiseBaseUrl + path;
        }

        public PromiseApi(Context context, AuthAPI authApi, string promisePath)
        {
            this.authApi = authApi;
            // Computed once, so later changes to context.PromiseUrl do not affect this instance.
            promiseBaseUrl = context.PromiseUrl + promisePath;
        }

        public async Task<string> GetAppInitObjectAsync()
        {
            string endpoint = GetPromiseUrl("/app/getappinitobject");
            HttpResponseMessage response = await authApi.SecureGetRequest(endpoint);

            if (response == null)
            {
                return null;
            }

            Logger.Log("Got app init object status: " + response.StatusCode);
            // Any non-2xx status ends in null, the same as no response, so callers cannot tell a
            // server error from missing data.
            if (response.IsSuccessStatusCode) {
                string json = await response.Content.ReadAsStringAsync();

                Logger.Log("App init object json, is null: " + (json == null) + " / " + json);
                if (string.IsNullOrWhiteSpace(json))
                {
                    return null;
                }

                return json;
            }

            return null;
        }

        /// <summary>
        /// Shared by the three image getters. A null id returns null without any request. Otherwise
        /// the id becomes the imageid query parameter; for example, id 7 on "/app/getapplogoimage"
        /// requests "/app/getapplogoimage?imageid=7" under the base URL. The body is returned as
        /// text without decoding, or null when it is empty or whitespace.
        /// </summary>
        async Task<string> GetAppImage(string endpoint, int? imageId)
        {
            if (imageId == null)
            {
                return null;
            }

            endpoint = GetPromiseUrl($"{endpoint}?imageid={imageId}");

            Logger.Log("get image URL: " + endpoint);

            HttpResponseMessage response = await authApi.SecureGetRequest(endpoint);

            if (response == null)
            {
                return null;
            }

            Logger.Log("Got image status code " + response.StatusCode);
            if (response.IsSuccessStatusCode)
            {
                string base64 = await response.Content.ReadAsStringAsync();

                Logger.Log($"Image content: " + base64);
                if (string.IsNullOrWhiteSpace(base64))
                {
                    return null;
                }

                return base64;
            }

            return null;
        }

        public async Task<string> GetAppLogoImageAsync(int? imageId)
        {
            return await GetAppImage("/app/getapplogoimage", imageId);
        }

        public async Task<string> GetAppBackgroundImageAsync(int? imageId)
        {
            return await GetAppImage("/app/getappbackgroundimage", imageId);
        }

        public async Task<string> GetAppSplashImageAsync(int? imageId)
        {
            return await GetAppImage("/app/getappsplashimage", imageId);
        }

        /// <summary>
        /// Unlike the init object and image getters, a blank body is returned as it is, not as
        /// null.
        /// </summary>
        public async Task<string> GetSupportedLanguagesAsync()
        {
            string endpoint = GetPromiseUrl("/config/getapplanguages");

            Logger.Log("get lang URL: " + endpoint);
            HttpResponseMessage response = await authApi.SecureGetRequest(endpoint);
            if (response == null)
            {
                return null;
            }

            Logger.Log("Got supported languages status: " + response.StatusCode);
            if (response.IsSuccessStatusCode)
            {
                string json = await response.Content.ReadAsStringAsync();

                Logger.Log("supported langugages content: " + json);

                return json;
            }

            return null;
        }

        /// <summary>
        /// Returns the tree JSON unparsed; the caller deserializes it.
        /// </summary>
        public async Task<string> GetTreeAsync()
        {
            string endpoint = GetPromiseUrl("/tree/getcurrenttree");

            Logger.Log("get tree URL: " + endpoint);
            HttpResponseMessage response = await authApi.SecureGetRequest(endpoint);
            if (response == null)
            {
                return null;
            }

            Logger.Log("got tree status: " + response.StatusCode);
            if (response.IsSuccessStatusCode)
            {
                try {
                    string treeJson = await response.Content.ReadAsStringAsync();

                    Logger.Log("got tree successfully");

                    return treeJson;
                } catch (Newtonsoft.Json.JsonReaderException)
                {
                    Logger.Log("Unable to read response");
                    return null;
                }
            }
            
            return null;
        }
        
        /// <summary>
        /// Returns the response as received, which may be null when the request failed. The caller
        /// interprets the status and the body.
        /// </summary>
        public async Task<HttpResponseMessage> SendRegistrationDto(RegistrationDTO registrationDto)
        {
            string endpoint = GetPromiseUrl("/app/registration/insert");

            Logger.Log("Sending registration to: " + endpoint);
            HttpResponseMessage response = await authApi.SecureJsonPostRequest(endpoint, registrationDto);

            return response;
        }
        
        /// <summary>
        /// registrationId comes from the server's reply to SendRegistrationDto, so images can only
        /// be sent after the registration exists. The list is posted as a single JSON array.
        /// </summary>
        public async Task SendImageDtos(int registrationId, List<ImageDTO> imageDtos)
        {
            string endpoint = GetPromiseUrl($"/registration/saveimages?registrationid={registrationId}");

            HttpResponseMessage response = await authApi.SecureJsonPostRequest(endpoint, imageDtos);

            Logger.Log("images sent " + response.StatusCode);
        }
    }
}
