/*
 * Wraps a remote authentication service: credential, email and trusted-device logins that return
 * raw JSON token lists or single JWTs, plus GET and POST requests that carry a bearer token.
 * SecureRequest takes the JWT from the shared Context and sends one request. If the token is
 * missing or the server answers 401, it goes through UpdateToken and PerformTokenRefreshAsync.
 * Those call RefreshTokenAsync and write the new JWT, the decoded token and the next refresh token
 * back into Context before saving it. When the refresh token itself is rejected, RefreshTokenAsync
 * falls back to a fresh login. Most failures come back as null rather than as exceptions.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ProMISe
{
    public class AuthAPI
    {
        /// <summary>
        /// Base URL and auth path joined once as plain strings. GetAuthUrl appends each endpoint
        /// the same way, so every segment must bring its own leading slash, e.g. base "B" + "/v1" +
        /// "/user/login" gives "B/v1/user/login".
        /// </summary>
        private readonly string authUrl;
        /// <summary>
        /// Shared mutable state that this class both reads and writes: user id, JWT, decoded token,
        /// refresh token, trust secret and demo flag.
        /// </summary>
        private readonly Context context;

        public string GetAuthUrl(string path) {
            return authUrl + path;
        }
        public AuthAPI(Context context, string authBaseUrl, string authPath) {
            this.context = context;
            authUrl = authBaseUrl + authPath;
        }

        /// <summary>
        /// Returns the raw response body only on 200; LoginUser and RefreshTokenAsync deserialize
        /// it as a list of strings. Empty or null inputs return null before any request is sent, as
        /// do a null response and any non-200 status.
        /// </summary>
        public async Task<string> Login(String enterprise, String username, String password)
        {
            Custom.Logger.Log("Login", "Login");
            if (String.IsNullOrEmpty(enterprise) || String.IsNullOrEmpty(username) || String.IsNullOrEmpty(password))
            {
                Custom.Logger.Log("enterprise or username or password was null or empty", "Login");
                return null;
            }
            JObject jsonData = new JObject
            {
                { "application", Constants.ApplicationName },
                { "properties", new JObject { { "enterprise", enterprise }, { "username", username } } },
                { "account", new JObject { { "password", password } } }
            };
            Custom.Logger.Log("logging in", "Login");
            HttpResponseMessage response = await HttpRequests.JsonPostRequest(GetAuthUrl("/user/login"), jsonData);
            if (response == null) return null;
            if (response.StatusCode.Equals(HttpStatusCode.OK))
            {
                Custom.Logger.Log("Login response OK", "Login");
                return await response.Content.ReadAsStringAsync();
            }
            else
            {
                Custom.Logger.Log("Login response status code: " + response.StatusCode.ToString(), "Login");
                return null;
            }
        }

        /// <summary>
        /// Expects the body to be a JSON array of strings and returns its first element. An empty
        /// array, malformed JSON or a non-200 status all give null.
        /// </summary>
        public async Task<string> GetToken(int userId, string email, string password) {
            JObject jsonData = new JObject
            {
                { "user_id", userId },
                { "email", email },
                { "password", password }
            };
            Custom.Logger.Log("Requesting token for user " + userId, nameof(GetToken));
            HttpResponseMessage response = await HttpRequests.JsonPostRequest(GetAuthUrl("/user/token/get"), jsonData);
            if (response == null) return null;
            if (response.StatusCode.Equals(HttpStatusCode.OK))
            {
                Custom.Logger.Log("Login response OK", nameof(GetToken));
                try {
                    List<String> tokens = JsonConvert.DeserializeObject<List<String>>(await response.Content.ReadAsStringAsync());
                    if (tokens.Count > 0) {
                        String jwt = tokens.First();
                        Custom.Logger.Log("Token found!", nameof(GetToken));
                        return jwt;
                    }
                    Custom.Logger.Log("Unable to find token", nameof(GetToken));
                    return null;
                }
                catch (JsonException e) { return null; }
            }
            else
            {
                Custom.Logger.Log("Login response status code: " + response.StatusCode.ToString(), nameof(GetToken));
                return null;
            }
        }

        /// <summary>
        /// The known enterprise ids go out as a JSON array. This call posts to a fixed address
        /// rather than one built by GetAuthUrl, and returns the raw body on 200, otherwise null.
        /// </summary>
        public async Task<string> LoginEmail(String email, String password, List<int> knownEnterpriseIds) {
            JObject jsonData = new JObject
            {
                { "application", Constants.ApplicationName },
                { "account", new JObject { { "email", email }, { "password", password } } },
                { "knownenterpriseids", new JArray(knownEnterpriseIds) }
            };
            Custom.Logger.Log("Logging in using email address", "LoginEmail");
            Custom.Logger.Log(" >>> " + email, "LoginEmail");
            HttpResponseMessage response = await HttpRequests.JsonPostRequest("https://translations.example/auth-api/api/v1/user/login", jsonData);
            if (response == null) return null;
            if (response.StatusCode.Equals(HttpStatusCode.OK))
            {
                Custom.Logger.Log("Login response OK", "LoginEmail");
                return await response.Content.ReadAsStringAsync();
            }
            else
            {
                Custom.Logger.Log("Login response status code: " + response.StatusCode.ToString(), "LoginEmail");
                return null;
            }
        }


        /// <summary>
        /// Trades the stored device secret for a JWT and a rotated secret. The response must hold
        /// "newSecret" and a "tokens" collection with exactly one entry.
        /// </summary>
        public async Task<String> LoginTrustedDevice(Int32 userId, String deviceId, String secret) {
            JObject jsonData = new JObject {
                { "userId", userId },
                { "deviceId", deviceId },
                { "propertyKey", Constants.EnterpriseKey },
                { "secret", secret}
            };
            Custom.Logger.Log("Url: " + GetAuthUrl("/account/trusted/devices/login"), "LoginTrustedDevice");
            HttpResponseMessage response = await HttpRequests.JsonPostRequest(GetAuthUrl("/account/trusted/devices/login"), jsonData);
            if (response == null) return null;
            if (response.StatusCode == HttpStatusCode.OK) {
                JObject responseData = JObject.Parse(await response.Content.ReadAsStringAsync());
                String newSecret = responseData["newSecret"].ToObject<String>();
                Custom.Logger.Log("got new secret", "LoginTrustedDevice");
                // Each child token is keyed by its own string form, so the count check below tests
                // how many tokens the server sent.
                Dictionary<string,JToken> tokensDictionary = responseData["tokens"].ToDictionary(k => k.ToString(), k => k);
                // With zero or several tokens this returns before the new secret is stored, so
                // Context keeps the old secret.
                if (tokensDictionary.Count != 1) return null;
                String jwtToken = tokensDictionary.First().Value.ToObject<String>();
                // The rotated secret is stored only after a JWT has been extracted.
                context.TrustSecret = newSecret;
                return jwtToken;
            }
            return null;
        }

        /// <summary>
        /// Needs both UserId and RefreshToken in Context; if either is null it returns null without
        /// a network call. The id is sent as a string.
        /// </summary>
        public async Task<String> RefreshTokenAsync() {
            Int32? userId = context.UserId;
            if (userId == null) return null;
            String refreshToken = context.RefreshToken;
            Custom.Logger.Log("RefreshToken present: " + (refreshToken != null).ToString(), "RefreshTokenAsync");
            if (refreshToken == null) return null;
            JObject jsonData = new JObject
            {
                { "id", userId.Value.ToString() },
                { "token", refreshToken }
            };
            Custom.Logger.Log("AuthAPI: TOKEN refresh for user " + userId.Value.ToString(), "RefreshTokenAsync");
            HttpResponseMessage response = await HttpRequests.JsonPostRequest(GetAuthUrl("/user/token/refresh"), jsonData);
            Custom.Logger.Log("AuthAPI: response null? " + (response == null).ToString(), "RefreshTokenAsync");
            if (response == null) return null;
            String jwtToken = null;
            // A 200 is parsed as a token array, a 401 triggers a full re-login, and any other
            // status leaves jwtToken null.
            switch (response.StatusCode) {
                default: 
                    Custom.Logger.Log("AuthAPI: Unhandled status code.", "RefreshTokenAsync");
                    break;
                case HttpStatusCode.OK: {
                        Custom.Logger.Log("AuthAPI: Got refresh response OK", "RefreshTokenAsync");
                        jwtToken = await HandleJwtRefreshResponse(response);
                    }
                    break;
                case HttpStatusCode.Unauthorized: {
                        // refresh token is old. Get a new one/re-login the device

                        if (context.DemoMode) {
                            // Demo mode logs in again with the built-in demo account. An empty
                            // token list yields null through FirstOrDefault.
                            String loginResult = await Login(Constants.DemoEnterprise, Constants.DemoUser, Constants.DemoUserPassword);
                            if (loginResult == null) return null;
                            jwtToken = JsonConvert.DeserializeObject<List<String>>(loginResult).FirstOrDefault();
                        } else {
                            // Outside demo mode the device logs in with its stored trust secret,
                            // which also rotates TrustSecret in Context.
                            jwtToken = await LoginTrustedDevice(userId.Value, App.DeviceStrings.GetDeviceId(), context.TrustSecret);
                        }
                    } break;
            }
            return jwtToken;
        }

        /// <summary>
        /// Reads a JSON array of strings and takes index 0. An empty array throws, and the
        /// exception reaches SecureRequest's catch when the refresh started there.
        /// </summary>
        private async Task<String> HandleJwtRefreshResponse(HttpResponseMessage response) {
            String content = await response.Content.ReadAsStringAsync();
            Custom.Logger.Log("AuthAPI: got response", "HandleJwtRefreshResponse");
            String jwtToken = JArray.Parse(content).ToObject<String[]>()[0];
            Custom.Logger.Log("AuthAPI: Returning from refresh.", "HandleJwtRefreshResponse");
            return jwtToken;
        }

        /// <summary>
        /// Goes through SecureJsonPostRequest, so it needs a JWT in Context or one that can be
        /// refreshed. Returns the "secret" field as text, or null on any non-success status or
        /// unparsable body.
        /// </summary>
        public async Task<String> AddTrustedDevice(Int32 userId, String deviceId) {
            JObject data = new JObject {
                { "userId", userId },
                { "deviceId", deviceId }
            };

            Custom.Logger.Log("Login: Getting secret", "AddTrustedDevice");
            HttpResponseMessage response = await SecureJsonPostRequest(GetAuthUrl("/account/trusted/devices/add"), data);
            if (response == null || !response.IsSuccessStatusCode){
                Custom.Logger.Log("Request error", "AddTrustedDevice");
                return null;
            }
            String content = await response.Content.ReadAsStringAsync();
            Custom.Logger.Log("Got secret response", "AddTrustedDevice");
            try {
                JObject responseData = JObject.Parse(content);
                return responseData["secret"].ToString();
            } catch (JsonReaderException) {
                Custom.Logger.Log("Unable to parse json", "AddTrustedDevice");
                return null;
            }
        }
        /// <summary>
        /// Accepts exactly one token in the login result. A null, empty or multi-element list gives
        /// null.
        /// </summary>
        public async Task<String> LoginUser(String enterprise, String username, String password) {
            Custom.Logger.Log("Login: Logging in user using credentials.", "LoginUser");
            String loginResult = await Login(enterprise, username, password);
            if (loginResult == null) return null;
            List<String> jwt = JsonConvert.DeserializeObject<List<String>>(loginResult);
            if (jwt == null || jwt.Count != 1) return null;
            return jwt[0];
        }


        public enum Method { GET,POST };
        private delegate Task<HttpResponseMessage> SecureRequestDelegate(HttpClient httpClient);
        /// <summary>
        /// The refresh currently in flight, shared so that concurrent callers await one refresh
        /// instead of each starting their own.
        /// </summary>
        private Task<String> refreshTokenAsync;
        private async Task<String> PerformTokenRefreshAsync(String caller) {
            // A null or completed task means no refresh is running, so this caller starts one and
            // owns writing the results into Context.
            if (refreshTokenAsync == null || refreshTokenAsync.IsCompleted) {
                // this is the first thread to refresh the token.
                Custom.Logger.Log("First thread to refresh token, called from " + caller, "PerformTokenRefreshAsync");
             

                refreshTokenAsync = RefreshTokenAsync();
                String jwt = await refreshTokenAsync;
                context.JwtToken = jwt;
                // The new JWT is decoded and its "refresh_token" payload claim becomes the refresh
                // token for the next round; then everything is persisted.
                context.JwtSecurityToken = context.JwtSecurityTokenHandler.ReadJwtToken(jwt);
                context.RefreshToken = context.JwtSecurityToken.Payload["refresh_token"].ToString();
                context.SaveToDatabase();
                Custom.Logger.Log("AuthAPI: UPDATED JWT", "PerformTokenRefreshAsync");
                return jwt;
            } else {
                // another thread is refreshing the token.
                Custom.Logger.Log("Thread awaiting for other thread to refresh token, called from " + caller, "PerformTokenRefreshAsync");
                // Waiting callers get the same JWT but leave the Context updates to the first
                // caller.
                return await refreshTokenAsync;
            }
        }

        /// <summary>
        /// Builds a fresh HttpClient per call using the buffer-size and timeout constants and
        /// attaches the JWT as a Bearer header. GET ignores the content; any other Method value
        /// logs and returns null.
        /// </summary>
        private async Task<HttpResponseMessage> SingleRequest(String url, String jwtToken, HttpContent content, Method method) {
            HttpClient httpClient = new HttpClient {
                MaxResponseContentBufferSize = Constants.MaxResponseContentBufferSize,
                Timeout = Constants.Timeout
            };
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", jwtToken);
            switch (method) {
                case Method.GET: {
                        return await httpClient.GetAsync(url);
                    }
                case Method.POST: {
                        Custom.Logger.Log(content.ToString(), "SingleRequest");
                        return await httpClient.PostAsync(url, content);
                    }
            }
            Custom.Logger.Log("Unhandled method " + method.ToString(), "SingleRequest");
            return null;
        }
        /// <summary>
        /// A null object yields null content, which is what SecureGetRequest passes; anything else
        /// becomes a UTF-8 JSON string body.
        /// </summary>
        public static HttpContent MakeRequestContent(object @object) {
            if (@object == null) return null;
            return new StringContent(JsonConvert.SerializeObject(@object), Encoding.UTF8, "application/json");
        }
        /// <summary>
        /// Makes at most two attempts: an optional token fetch when Context has none, one request,
        /// and one retry after a refresh if the first answer is 401. Any exception along the way is
        /// logged and turned into null.
        /// </summary>
        public async Task<HttpResponseMessage> SecureRequest(string url, object content, Method method) {
            try {
                // attach JWT Token to header
                String jwtToken = context.JwtToken;
                if (jwtToken == null) {
                    jwtToken = await UpdateToken();
                    if (jwtToken == null) return null;
                }

                // always add jwt token to header
                HttpResponseMessage response = await SingleRequest(url, jwtToken, MakeRequestContent(content), method);

                if (response == null) return null;
                // Example: an expired JWT gets 401, UpdateToken obtains a new one, and the request
                // is sent again. The second response is returned whatever its status, even another
                // 401.
                if (response.StatusCode == HttpStatusCode.Unauthorized) {
                    // Check if our token is expired by checking the http response status code
                    jwtToken = await UpdateToken();
                    if (jwtToken == null) return null;

                    // retry the request
                    return await SingleRequest(url, jwtToken, MakeRequestContent(content), method);
                }
                return response;

            } catch (Exception e) {
                Custom.Logger.Log("Unable to do SecureRequest", e, "SecureRequest");
                return null;
            }
        }

        /// <summary>
        /// Also sets and saves the JWT for callers that only awaited another caller's refresh,
        /// since PerformTokenRefreshAsync updates Context only for the caller that started it.
        /// </summary>
        private async Task<String> UpdateToken() {
            String jwtToken = await PerformTokenRefreshAsync(nameof(SecureRequest));
            if (jwtToken == null) {
                Custom.Logger.Log("Unable to refresh token", nameof(UpdateToken));
                return null;
            }

            context.JwtToken = jwtToken;
            context.SaveToDatabase();
            return jwtToken;
        }
        /// <summary>
        /// GET with no body, through the same token and retry handling.
        /// </summary>
        public async Task<HttpResponseMessage> SecureGetRequest(string url) {
            return await SecureRequest(url, null, Method.GET);
        }

        /// <summary>
        /// POST whose value is serialized to JSON by MakeRequestContent, through the same token and
        /// retry handling.
        /// </summary>
        public async Task<HttpResponseMessage> SecureJsonPostRequest(string url, object value) {
            return await SecureRequest(url, value, Method.POST);
        }


    }
}
