using System.Collections.Generic;

namespace ProMISe
{
    public class RawSendService
    {
        /// <summary>
        /// Keyed by name. Adding an existing key with Add throws.
        /// </summary>
        public Dictionary<string, ResponseCallback> Callbacks { get; } = new Dictionary<string, ResponseCallback>();
        public delegate string ResponseCallback(string url, string requestBody, string callbackMethodName);
        
        private readonly AuthAPI authAPI;

        public RawSendService(AuthAPI authAPI)
        {
            this.authAPI = authAPI;
        }
        
        public void PostSecure(string url, string body)
        {
        }
    }
}
