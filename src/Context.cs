/*
 * Holds the app's session state and drives startup, login and logout, returning the first
 * NavigationPage to show. Nearly every user setting is a pass-through property over one
 * SettingsEntity kept in a field. Load, Logout or a login path must assign that entity before any
 * of those properties is touched, and SaveToDatabase or Update persists it. Startup either
 * restores tree, translations and languages from JSON stored in that entity, or builds a bare
 * entity with translations read from the assembly. Login gets a JWT from the auth service and
 * reads claims from it. It then fetches app settings, images, translations, languages, the tree
 * and a trust secret, saves them and creates the SendService.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ProMISe.Entities;
using ProMISe.Json;
using Xamarin.Forms;
using ProMISe.Custom;
using System.Security.Cryptography;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.IdentityModel.Tokens.Jwt;

namespace ProMISe
{
    public class Context
    {
        /// <summary>
        /// Created by Initialized after a successful load or login; null until then, and
        /// GetSendService returns it as it is.
        /// </summary>
        private SendService sendService;
        /// <summary>
        /// Backing store for most public properties; null until LoadDashboard or LoadLogin assigns
        /// it, so property access before then throws NullReferenceException.
        /// </summary>
        private SettingsEntity settingsEntity;
        /// <summary>
        /// Read and reset by the ShowUpdate getter; starts at the enum's zero value.
        /// </summary>
        private UpdateAlert updateAlert;

        public Tree Tree { get; private set; }
        public AuthAPI AuthApi{ get; private set; }
        public AppInitDTO AppInit { get; private set; }
        public PromiseApi PromiseApi { get; private set; }
        public JwtSecurityToken JwtSecurityToken { get; set; }
        public Translations Translations { get; private set; }
        public List<LanguageDTO> AppLanguages { get; private set; }
        /// <summary>
        /// One shared handler, used to read claims from login tokens.
        /// </summary>
        public JwtSecurityTokenHandler JwtSecurityTokenHandler { get; } = new JwtSecurityTokenHandler();

        public delegate void AppResumeEventHandler();
        /// <summary>
        /// Raised only by AppResumed.
        /// </summary>
        public event AppResumeEventHandler AppResumedEvent;

        public delegate void AccessPointChangedEventHandler();
        /// <summary>
        /// Raised every time the AccessPoint setter runs, even when the value is unchanged.
        /// </summary>
        public event AccessPointChangedEventHandler AccessPointChanged;

        public void AppResumed()
        {
            AppResumedEvent?.Invoke();
        }

        /// <summary>
        /// A stored settings row with a non-null UserId restores the dashboard; anything else
        /// starts at the login page.
        /// </summary>
        public NavigationPage Load()
        {
            if (HasUser())
            {
                Logger.Log("App: User found, initializing from database");
                return LoadDashboard();
            }

            Logger.Log("App: No user found, Initializing from assembly");
            return LoadLogin();
        }

        /// <summary>
        /// Wipes and recreates the database, resets the theme and persists a fresh settings row.
        /// LoadLogin then replaces the field with another SettingsEntity that is not saved.
        /// </summary>
        public NavigationPage Logout()
        {
            Logger.Log("Logging out!");
            DatabaseManager.ClearDatabase();
            DatabaseManager.OpenDatabase();
            DatabaseManager.InitializeDatabase();
            Util.ApplyTheme(Util.GetDefaultTheme());
            // Create settings to save theme in
            new SettingsEntity().Update();
            return LoadLogin();
        }

        /// <summary>
        /// Returns only a placeholder, never the value, so secrets can appear in logs: null or
        /// empty gives &lt;empty&gt;, anything else gives &lt;redacted&gt;.
        /// </summary>
        private static string Redact(string secret)
        {
            return string.IsNullOrEmpty(secret) ? "<empty>" : "<redacted>";
        }

        /// <summary>
        /// Restores a logged-in session from the stored SettingsEntity, or falls back to the login
        /// page when none exists.
        /// </summary>
        private NavigationPage LoadDashboard()
        {
            Logger.Log("Initializing context");
            settingsEntity = SettingsEntity.Find();

            if (settingsEntity == null)
            {
                return LoadLogin();
            }

            Logger.Log("UserID: " + UserId);
            Logger.Log("TrustSecret: " + Redact(TrustSecret));
            // These JSON strings were stored by AsyncLoad during login, so translations, languages
            // and the tree are rebuilt without contacting the server.
            var translationMaps = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(settingsEntity.SerializedTranslationsByLocale);
            Logger.Log("TwoLetterLocale: " + settingsEntity.TwoLetterLanguage);

            List<LanguageDTO> languages = JsonConvert.DeserializeObject<List<LanguageDTO>>(settingsEntity.SerializedAppLanguages);

            Tree = new Tree(JsonConvert.DeserializeObject<TreeDTO>(settingsEntity.SerializedTree));
            Translations = new Translations(this, languages, settingsEntity.TwoLetterLanguage, translationMaps);

            TreeVersion = Tree.Version;
            PromiseUrl = settingsEntity.PromiseUrl;

            // The APIs are rebuilt before the refresh below because LoadSettingsAndTheme calls
            // PromiseApi.
            AuthApi = new AuthAPI(this, Constants.AuthBaseUrl, Constants.AuthPath);
            PromiseApi = new PromiseApi(this, AuthApi, Constants.PromisePath);

            // Blocks on a thread-pool task until settings, images and theme are refreshed. The
            // bool result is discarded, so a failed refresh still continues with the stored data,
            // while an exception surfaces here wrapped in an AggregateException.
            _ = Task.Run(async () => await LoadSettingsAndTheme()).Result;
            
            Logger.Log("Logo" + settingsEntity.SerializedLogo);
            Logger.Log($@"
            Initialized from Database
            DemoMode = {DemoMode}
            PromiseUrl = {PromiseUrl}        
            UserID = {UserId}
            Username = {Username}
            Enterprise = {Enterprise}
            TrustSecret = {Redact(TrustSecret)}
            TwoLetterLocale = {TwoLetterLanguage}
            Translations = {Translations.LanguageCount}
            AppLanguages Size = {Translations.Languages.Count}
            TreeVersion = {TreeVersion}
            RefreshToken = {Redact(RefreshToken)}
            AccessPoint = {AccessPoint}
            IsWifiOnly = {IsWifiOnly}
            ");

            // Creates the SendService only once the context state is complete.
            Initialized();

            Logger.Log("App: Going to main page");
            return new NavigationPage(new DashboardPage(this, true));
        }

        /// <summary>
        /// Starts an unauthenticated session: a new, unsaved SettingsEntity, the device culture's
        /// language and the translations bundled in the assembly.
        /// </summary>
        private NavigationPage LoadLogin()
        {
            // Must come before the TwoLetterLanguage assignment, whose setter writes into this
            // entity.
            settingsEntity = new SettingsEntity();

            // For example, a Dutch device culture yields nl.
            TwoLetterLanguage = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            Dictionary<string, Dictionary<string, string>> translationsFromAssembly = DatabaseManager.GetTranslationsFromAssembly();
            // Languages stay null here; AsyncLoad fills them in after login.
            Translations = new Translations(this, null, TwoLetterLanguage, translationsFromAssembly);

            Logger.Log($@"
            Initialized from Assembly
            TwoLetterLanguage = {TwoLetterLanguage}
            Translations = {Translations.LanguageCount}
            IsWifiOnly = {IsWifiOnly}
            ");

            Logger.Log("App: Going to login page");
            return new NavigationPage(new MainPage(this));
        }

        /// <summary>
        /// Fetches the published iOS version string and parses it. A null response, a non-OK
        /// status, a network error or an unparsable body all give 2.0.
        /// </summary>
        public async Task<Version> GetIosVersion()
        {
            HttpClient client = new HttpClient();
            try {
                HttpResponseMessage response = await client.GetAsync(Constants.IosVersionUrl);
                if (response == null || response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    return new Version("2.0");
                }

                return new Version(await response.Content.ReadAsStringAsync());
            }
            catch (Exception ignore) {
                return new Version("2.0");
            }
        }

        /// <summary>
        /// Runs one login per server URL at the same time and keys each result by its URL. Task i
        /// and result i line up because Task.WhenAll keeps input order.
        /// </summary>
        private async Task<Dictionary<string, Dictionary<string,string>>> GetJwtTokensPerUserIdPerUrl(List<string> urls, string email, string password, AuthAPI authApi)
        {
            int len = urls.Count;
            Task<Dictionary<string, string>>[] jwtTasks = new Task<Dictionary<string,string>>[len];
            Dictionary<string, Dictionary<string,string>> result = new Dictionary<string, Dictionary<string, string>>();
            for (int i = 0; i < len; i++)
            {
                jwtTasks[i] = GetJwtTokensPerUserId(urls[i], email, password, authApi);
            }

            Dictionary<string, string>[] userIdJwtsPerUrl = await Task.WhenAll(jwtTasks);
            for (int i = 0; i < len; i++)
            {
                // A URL that appears twice in the list makes Add throw ArgumentException.
                result.Add(urls[i], userIdJwtsPerUrl[i]);
            }

            return result;
        }

        /// <summary>
        /// Logs in against one server and returns a map from user id to token string. When the
        /// login yields nothing it returns an empty map, so that server contributes no accounts.
        /// </summary>
        private async Task<Dictionary<string, string>> GetJwtTokensPerUserId(string url, string email, string password, AuthAPI authApi)
        {
            // May be null when the server gives no usable list; that null is passed on to
            // LoginEmail as it is.
            List<int> knownEnterpriseIds = await GetKnownEnterpriseIdArray(url);
            string jwtAll = await authApi.LoginEmail(email, password, knownEnterpriseIds);

            if (jwtAll == null)
            {
                return new Dictionary<string, string>();
            }

            Dictionary<string,string> userIdJwts = JsonConvert.DeserializeObject<Dictionary<string, string>>(jwtAll);
            return userIdJwts;
        }

        /// <summary>
        /// Reads the server's known enterprise ids as a JSON int array. Returns null for no
        /// response, a non-OK status or a body that is not such an array.
        /// </summary>
        private async Task<List<int>> GetKnownEnterpriseIdArray(string url) {
            HttpResponseMessage response = await HttpRequests.GetRequest(url+ Constants.PromiseKnownEnterpriseIdsPath);
            if (response == null)
            {
                return null;
            }

            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string serializedKnownEnterpriseIDs = await response.Content.ReadAsStringAsync();
                try
                {
                    return JsonConvert.DeserializeObject<List<int>>(serializedKnownEnterpriseIDs);
                }
                catch (JsonException ignore)
                {
                    // no valid stringified array
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Looks the email up on every listed server and turns each account found into an
        /// EmailLoginInfo, which LoginEmailInfo can later complete.
        /// </summary>
        public async Task<List<EmailLoginInfo>> LoginEmail(string email, string password, List<string> promiseApiUrls)
        {
            // The fixed server entries are appended to the caller's own list object, so the caller
            // sees them afterward too.
            promiseApiUrls.Add("https://test.server-one.example");
            promiseApiUrls.Add("https://online.server-two.example");
            promiseApiUrls.Add("https://tenant.server-one.example");
            // This AuthApi is kept and reused by LoginEmailInfo, so LoginEmail must run before it.
            AuthApi = new AuthAPI(this, Constants.AuthBaseUrl, Constants.AuthPath);
            Dictionary<string, Dictionary<string,string>> urlToUserIdJwTokens = await GetJwtTokensPerUserIdPerUrl(promiseApiUrls, email, password, AuthApi);

            List<EmailLoginInfo> emailLoginInfos = new List<EmailLoginInfo>();
            foreach (KeyValuePair<string, Dictionary<string,string>> apiUrlToUserIdJwTokens in  urlToUserIdJwTokens)
            {
                string promiseUrl = apiUrlToUserIdJwTokens.Key;
                Dictionary<string, string> userIdToJwtToken = apiUrlToUserIdJwTokens.Value;
                bool multipleEmailLinkedAccounts = userIdToJwtToken.Count > 1;
                foreach (KeyValuePair<string,string> userIdToJwtTokenPair in userIdToJwtToken)
                {
                    string jwtToken = userIdToJwtTokenPair.Value;
                    string enterprise;
                    // When there are multiple accounts linked to the email, we need to ask the user to select an account
                    if (multipleEmailLinkedAccounts)
                    {
                        // With several accounts, the map value is used as the enterprise name and
                        // the entry carries no token. LoginEmailInfo returns false for such an
                        // entry because its token is empty.
                        enterprise = jwtToken;
                        jwtToken = null;
                    }
                    else
                    {
                        // With one account, the value is a token and its enterprise claim is read;
                        // a missing claim throws, and nothing here catches it.
                        enterprise = EnterpriseFromToken(jwtToken);
                    }
                    emailLoginInfos.Add(new EmailLoginInfo {UserId = userIdToJwtTokenPair.Key, Enterprise = enterprise, JwtToken = jwtToken, PromiseUrl = promiseUrl, Email = email });
                }
            }

            foreach (EmailLoginInfo emailLoginInfo in emailLoginInfos)
            {
                Logger.Log("UserId      : " + emailLoginInfo.UserId + "\\n\n" +
                              "                              Url         : " + emailLoginInfo.PromiseUrl + "\\n\n" +
                              "                              JwtToken    : " + Redact(emailLoginInfo.JwtToken) + "\\n\n" +
                              "                              Enterprise  : " + emailLoginInfo.Enterprise + "\\n\n" +
                              "                              \\n");
            }
            return emailLoginInfos;
        }

        /// <summary>
        /// Completes a login chosen from LoginEmail's results: sets the server, reads claims from
        /// the entry's token, registers the device and loads data, then stores the session. Returns
        /// false on missing input, an unreadable token or a failed load.
        /// </summary>
        public async Task<bool> LoginEmailInfo(EmailLoginInfo loginInfo)
        {
            PromiseUrl = loginInfo.PromiseUrl;
            // Uses the AuthApi already held by the context, normally the one LoginEmail created.
            PromiseApi = new PromiseApi(this, AuthApi, Constants.PromisePath);
            string jwt = loginInfo.JwtToken;

            // DeviceStrings may be null, which gives a null device id and an early false.
            string deviceId = App.DeviceStrings?.GetDeviceId();

            Logger.Log("jwt: " + Redact(jwt) + ", deviceId: " + deviceId);
            if (Util.AnyStringIsNullOrEmpty(jwt, deviceId))
            {
                return false;
            }

            // Stored before the claims are parsed, so a failed parse still leaves this token in
            // the settings object, though unsaved.
            JwtToken = jwt;

            string refreshToken;
            string accessPoint;
            int userId;
            try
            {
                // refresh_token and accesspoint come from the payload, and the user id comes from
                // the jti claim. A missing claim or a non-numeric id lands in the catch and
                // returns false.
                JwtSecurityToken securityToken = JwtSecurityTokenHandler.ReadJwtToken(jwt);
                refreshToken = securityToken.Payload["refresh_token"].ToString();
                accessPoint = securityToken.Payload["accesspoint"].ToString();
                userId = int.Parse(securityToken.Id);
            }
            catch (Exception e)
            {
                Logger.Log("Could not parse JWT token", e);
                return false;
            }

            Logger.Log($"UserId: {userId}");

            // Started now but awaited inside AsyncLoad, so device registration overlaps the
            // settings and image requests.
            Task<string> getTrustSecretTask = AuthApi.AddTrustedDevice(userId, deviceId);

            if (!await LoadSettingsAndTheme())
            {
                return false;
            }

            // AsyncLoad also stores the trust secret, and it fails when the task returns null.
            if (!await AsyncLoad(getTrustSecretTask))
            {
                return false;
            }

            // Session fields are assigned only after every load succeeded and then persisted
            // together; the AccessPoint assignment also raises AccessPointChanged.
            DemoMode = false;
            UserId = userId;
            RefreshToken = refreshToken;
            AccessPoint = accessPoint;
            Username = loginInfo.Email;
            Enterprise = loginInfo.Enterprise;
            SaveToDatabase();

            Logger.Log($@"
            Context Login
            DemoMode = {DemoMode}
            PromiseUrl = {PromiseUrl}
            UserID = {UserId}
            TrustSecret = {Redact(TrustSecret)}
            TwoLetterLocale = {TwoLetterLanguage}
            Translations = {Translations.LanguageCount}
            TreeVersion = {TreeVersion}
            Languages size = {Translations.Languages.Count}
            Tree Version = {Tree.Version}
            RefreshToken = {Redact(RefreshToken)}
            AccessPoint = {AccessPoint}
            Username = {Username}
            Enterprise = {Enterprise}
            IsWifiOnly = {IsWifiOnly}
            ");

            Initialized();

            return true;
        }

        /// <summary>
        /// Reads the enterprise claim; throws if the token cannot be read or lacks that claim.
        /// </summary>
        private string EnterpriseFromToken(string jwtToken)
        {
            JwtSecurityToken securityToken = JwtSecurityTokenHandler.ReadJwtToken(jwtToken);
            return securityToken.Payload["enterprise"].ToString();
        }

        /// <summary>
        /// Username and password login against the given server and enterprise. It follows the same
        /// claim, device and load steps as LoginEmailInfo, but creates its own AuthApi and keeps
        /// the caller's demo flag.
        /// </summary>
        public async Task<bool> Login(bool demoMode, string promiseUrl, string enterprise, string username, string password)
        {
            PromiseUrl = promiseUrl;

            AuthApi = new AuthAPI(this, Constants.AuthBaseUrl, Constants.AuthPath);
            PromiseApi = new PromiseApi(this, AuthApi, Constants.PromisePath);
            string jwt = await AuthApi.LoginUser(enterprise, username, password);

            string deviceId = App.DeviceStrings?.GetDeviceId();

            Logger.Log("jwt: " + Redact(jwt) + ", deviceId: "+ deviceId);
            if (Util.AnyStringIsNullOrEmpty(jwt, deviceId))
            {
                return false;
            }

            JwtToken = jwt;

            string refreshToken;
            string accessPoint;
            int userId;
            try {
                JwtSecurityToken securityToken = JwtSecurityTokenHandler.ReadJwtToken(jwt);
                refreshToken = securityToken.Payload["refresh_token"].ToString();
                accessPoint = securityToken.Payload["accesspoint"].ToString();
                userId = int.Parse(securityToken.Id);
            }
            catch (Exception e)
            {
                Logger.Log("Could not parse JWT token", e);
                return false;
            }

            Logger.Log($"UserId: {userId}");

            Task<string> getTrustSecretTask = AuthApi.AddTrustedDevice(userId, deviceId);

            if (!await LoadSettingsAndTheme())
            {
                return false;
            }

            if (!await AsyncLoad(getTrustSecretTask))
            {
                return false;
            }

            // The demo flag and credentials are stored only after all loads succeed.
            DemoMode = demoMode;
            UserId = userId;
            Username = username;
            Enterprise = enterprise;
            RefreshToken = refreshToken;
            AccessPoint = accessPoint;
            SaveToDatabase();

            Logger.Log($@"
            Context Login
            DemoMode = {DemoMode}
            PromiseUrl = {PromiseUrl}
            UserID = {UserId}
            TrustSecret = {Redact(TrustSecret)}
            TwoLetterLocale = {TwoLetterLanguage}
            Translations = {Translations.LanguageCount}
            Languages size = {Translations.Languages.Count}
            Tree Version = {Tree.Version}
            RefreshToken = {Redact(RefreshToken)}
            AccessPoint = {AccessPoint}
            IsWifiOnly = {IsWifiOnly}
            TreeVersion = {TreeVersion}
            ");

            Initialized();

            return true;
        }

        /// <summary>
        /// Fetches AppInit, downloads any image whose id changed, records the new ids, applies the
        /// server theme and persists. Returns false without changes if AppInit cannot be fetched.
        /// </summary>
        public async Task<bool> LoadSettingsAndTheme()
        {
            if (!await LoadSettings())
            {
                return false;
            }

            // The image requests compare against the ids still stored from the last run, so the id
            // updates below must follow them.
            await RequestSerializedLogoImage();
            await RequestSerializedSplashImage();
            await RequestSerializedBackgroundImage();

            // A null id is stored as -1. Example: stored logo id 5 and AppInit id 7 fetch a new
            // logo and then store 7; a second run with 7 skips the download.
            settingsEntity.ImageLogoId = AppInit.ImageLogoId ?? -1;
            settingsEntity.ImageSplashId = AppInit.ImageSplashId ?? -1;
            settingsEntity.ImageBackgroundId = AppInit.ImageBackgroundId ?? -1;

            Logger.Log("Splash set to: " + settingsEntity.SerializedSplash);

            Util.ApplyTheme(AppInit.Theme);
            settingsEntity.Update();

            return true;
        }

        /// <summary>
        /// Leaves AppInit unchanged and returns false when the server returns null.
        /// </summary>
        public async Task<bool> LoadSettings()
        {
            string serializedAppInitObject = await PromiseApi.GetAppInitObjectAsync();

            if (serializedAppInitObject == null)
            {
                return false;
            }
            AppInit = JsonConvert.DeserializeObject<AppInitDTO>(serializedAppInitObject);

            return true;
        }

        /// <summary>
        /// Equal ids mean the cached image is current; otherwise the image is fetched and written
        /// into the settings object through SerializedLogo.
        /// </summary>
        private async Task RequestSerializedLogoImage()
        {
            if(settingsEntity.ImageLogoId == AppInit.ImageLogoId)
            {
                return;
            }
            SerializedLogo = await PromiseApi.GetAppLogoImageAsync(AppInit.ImageLogoId);
        }

        /// <summary>
        /// Same id check as the logo, for the background image.
        /// </summary>
        private async Task RequestSerializedBackgroundImage()
        {
            if (settingsEntity.ImageBackgroundId == AppInit.ImageBackgroundId)
            {
                return;
            }
            SerializedBackground = await PromiseApi.GetAppBackgroundImageAsync(AppInit.ImageBackgroundId);
        }

        /// <summary>
        /// Same id check as the logo, for the splash image.
        /// </summary>
        private async Task RequestSerializedSplashImage()
        {
            if (settingsEntity.ImageSplashId == AppInit.ImageSplashId)
            {
                return;
            }
            SerializedSplash = await PromiseApi.GetAppSplashImageAsync(AppInit.ImageSplashId);
        }

        /// <summary>
        /// Reloads translations, languages and the tree, leaving the stored trust secret untouched.
        /// </summary>
        public async Task<bool> AsyncLoad()
        {
            return await AsyncLoad(null);
        }

        /// <summary>
        /// Refreshes only the tree and persists it; a null or empty response returns false and
        /// keeps the current tree.
        /// </summary>
        public async Task<bool> LoadTreeAsync()
        {
            string serializedTreeDTO = await PromiseApi.GetTreeAsync();
            if (string.IsNullOrEmpty(serializedTreeDTO))
            {
                return false;
            }

            settingsEntity.SerializedTree = serializedTreeDTO;

            TreeDTO treeDto = JsonConvert.DeserializeObject<TreeDTO>(serializedTreeDTO);
            Tree = new Tree(treeDto);
            TreeVersion = Tree.Version;

            settingsEntity.Update();
            return true;
        }

        /// <summary>
        /// Fetches translations, supported languages and the tree in parallel, plus the trust
        /// secret when a task is given. It then rebuilds Translations and Tree and copies the raw
        /// JSON into the settings object without saving it.
        /// </summary>
        public async Task<bool> AsyncLoad(Task<string> getTrustSecretTask)
        {
            // All three requests start before any await, so they run at the same time.
            Task<string> translationsByLocaleTask = TransAPI.GetTranslationsByLocaleAsync();
            Task<string> appLanguagesTask = PromiseApi.GetSupportedLanguagesAsync();
            Task<string> treeTask = PromiseApi.GetTreeAsync();

            string serializedTranslationsByLocale;
            string serializedAppLanguages;
            string serializedTree;

            if (getTrustSecretTask != null)
            {
                // WhenAll returns results in argument order, so index 3 is the trust secret; a
                // faulted task rethrows here.
                string[] results = await Task.WhenAll(translationsByLocaleTask, appLanguagesTask, treeTask, getTrustSecretTask);
                string trustSecret = results[3];
                if (trustSecret == null)
                {
                    return false;
                }
                // Assigned before the other responses are checked, so a later false return still
                // leaves the secret in the settings object.
                TrustSecret = trustSecret;
            }
            else
            {
                await Task.WhenAll(translationsByLocaleTask, appLanguagesTask, treeTask);
            }

            // These tasks are already complete, so awaiting them just takes each result.
            serializedTranslationsByLocale = await translationsByLocaleTask;
            serializedAppLanguages = await appLanguagesTask;
            serializedTree = await treeTask;

            Logger.Log("Translations from translations server:");
            Logger.Log(serializedTranslationsByLocale);

            // A null or empty response aborts before the settings object, Translations or Tree
            // change.
            if (Util.AnyStringIsNullOrEmpty(serializedTranslationsByLocale, serializedAppLanguages, serializedTree))
            {
                return false;
            }

            settingsEntity.SerializedTranslationsByLocale = serializedTranslationsByLocale;
            settingsEntity.SerializedAppLanguages = serializedAppLanguages;
            settingsEntity.SerializedTree = serializedTree;

            Logger.Log("Serialized app languaged: " + serializedAppLanguages);
            List<LanguageDTO> appLanguages = JsonConvert.DeserializeObject<List<LanguageDTO>>(serializedAppLanguages);
            Dictionary<string, Dictionary<string, string>> translations = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(serializedTranslationsByLocale);
            Logger.Log("Setting languages: " + appLanguages.Count);
            // Updates the existing Translations object in place, so LoadLogin or LoadDashboard
            // must have created it.
            Translations.SetTwoLetterLanguage(TwoLetterLanguage);
            Translations.Languages = appLanguages;
            Translations.PickLanguage();
            Translations.SetTranslationsByLocale(translations);
            Translations.SetTranslations();
            TreeDTO treeDto = JsonConvert.DeserializeObject<TreeDTO>(serializedTree);
            Tree = new Tree(treeDto);
            TreeVersion = Tree.Version;

            return true;
        }

        /// <summary>
        /// Replaces any previous SendService with one bound to this context.
        /// </summary>
        private void Initialized()
        {
            sendService = new SendService(this);
        }

        public SendService GetSendService()
        {
            return sendService;
        }

        /// <summary>
        /// Writes the current settings object to the database, logging a note first when no
        /// settings object exists.
        /// </summary>
        public void SaveToDatabase()
        {
            if (!IsInitialized())
            {
                Logger.Log("Cannot save context to database. Context was not initialized");
            }
            settingsEntity.Update();
        }

        /// <summary>
        /// Reads the stored settings into a local variable, not the field, so it can run before
        /// Load.
        /// </summary>
        public bool HasUser()
        {
            SettingsEntity settingsEntity = SettingsEntity.Find();

            if (settingsEntity == null)
            {
                return false;
            }

            return settingsEntity.UserId != null;
        }

        /// <summary>
        /// True once a settings object exists in memory, whether saved or not.
        /// </summary>
        public bool IsInitialized()
        {
            return settingsEntity != null;
        }

        /// <summary>
        /// These properties read and write the settings object directly; changes reach the database
        /// only when SaveToDatabase or another Update call runs.
        /// </summary>
        public int? PreferredLanguageId
        {
            get => settingsEntity.PreferredLanguageId;
            set => settingsEntity.PreferredLanguageId = value;
        }

        /// <summary>
        /// Value throws InvalidOperationException while no user id is set, for instance after
        /// LoadLogin and before a login finishes.
        /// </summary>
        public int UserId
        {
            get => settingsEntity.UserId.Value;
            set => settingsEntity.UserId = value;
        }
        public string Username
        {
            get => settingsEntity.Username;
            set => settingsEntity.Username = value;
        }

        public string Enterprise
        {
            get => settingsEntity.Enterprise;
            set => settingsEntity.Enterprise = value;
        }

        public string TrustSecret
        {
            get => settingsEntity.TrustSecret;
            set => settingsEntity.TrustSecret = value;
        }

        public string JwtToken
        {
            get => settingsEntity.JwtToken;
            set => settingsEntity.JwtToken = value;
        }

        public string RefreshToken
        {
            get => settingsEntity.RefreshToken;
            set => settingsEntity.RefreshToken = value;
        }

        /// <summary>
        /// Setting the value raises AccessPointChanged after the write.
        /// </summary>
        public string AccessPoint
        {
            get => settingsEntity.AccessPoint;
            set
            {
                settingsEntity.AccessPoint = value;
                AccessPointChanged?.Invoke();
            }
        }


        public string TwoLetterLanguage
        {
            get => settingsEntity.TwoLetterLanguage;
            set => settingsEntity.TwoLetterLanguage = value;
        }

        public bool ShowEnterSplash
        {
            get => settingsEntity.ShowEnterSplash;
            set => settingsEntity.ShowEnterSplash = value;
        }

        public bool DemoMode
        {
            get => settingsEntity.DemoMode;
            set => settingsEntity.DemoMode = value;
        }

        public string PromiseUrl
        {
            get => settingsEntity.PromiseUrl;
            set => settingsEntity.PromiseUrl = value;
        }

        public bool IsWifiOnly
        {
            get => settingsEntity.IsWifiOnly;
            set => settingsEntity.IsWifiOnly = value;
        }

        public int TreeVersion
        {
            get => settingsEntity.TreeVersion;
            set => settingsEntity.TreeVersion = value;
        }

        public string SerializedLogo
        {
            get => settingsEntity.SerializedLogo;
            set => settingsEntity.SerializedLogo = value;
        }

        public string SerializedBackground
        {
            get => settingsEntity.SerializedBackground;
            set => settingsEntity.SerializedBackground = value;
        }

        public string SerializedSplash
        {
            get => settingsEntity.SerializedSplash;
            set => settingsEntity.SerializedSplash = value;
        }

        /// <summary>
        /// Reading has a side effect: it returns the current value, then turns HideForPermission
        /// into Hide and anything else into Show. Example: after setting HideForPermission,
        /// successive reads return HideForPermission, Hide, then Show.
        /// </summary>
        public UpdateAlert ShowUpdate
        {
            get
            {
                UpdateAlert alert = this.updateAlert;
                if (this.updateAlert == UpdateAlert.HideForPermission)
                {
                    this.updateAlert = UpdateAlert.Hide;
                    return alert;
                }

                this.updateAlert = UpdateAlert.Show;
                return alert;

            }
            set => this.updateAlert = value;
        }
    }
}
