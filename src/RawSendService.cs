/*
 * Forwards a JSON body string to the secure POST of AuthAPI and holds a string-keyed table of
 * response callbacks.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace ProMISe
{
    public class RawSendService
    {
        public Dictionary<string, ResponseCallback> Callbacks { get; } = new Dictionary<string, ResponseCallback>();
        public delegate string ResponseCallback(string url, string requestBody, string callbackMethodName);
        
        private readonly AuthAPI authAPI;

        public RawSendService(AuthAPI authAPI)
        {
            this.authAPI = authAPI;
        }
        
        /// <summary>
        /// Posts the body as given, with the JWT, through the AuthAPI.
        /// </summary>
        public async void PostSecure(string url, string body)
        {
            // Wrapping the body in JRaw passes it on unparsed, so it is written exactly as given.
            await authAPI.SecureJsonPostRequest(url, new JRaw(body));
        }
    }
}
