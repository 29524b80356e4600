/*
 * Holds app-wide settings as static members: the demo account and enterprise names, API base
 * paths, service addresses, a request timeout, the local database file path and a settable image
 * path. The members written with => are evaluated on each access, DemoPromiseWebsiteUrl and
 * PromiseKnownEnterpriseIdsPath by joining other constants. Timeout and DatabasePath are computed
 * once, when the class is first used.
 */
using System;
using Xamarin.Essentials;

namespace ProMISe
{
    public static class Constants
    {
        public static int MaxRecentContacts => 5;
        
        public static string DemoEnterprise => "Demo";
        public static string DemoUser => "demoregister";
        public static string ApplicationName => "promise3";
        public static string EnterpriseKey => "enterprise";
        public static string AuthPath => "/auth-api/api/v1";
        public static string TwoLetterLanguageFallback => "en";
        
        public static string DemoUserPassword => "<demo-password>";
        public static string PromisePath => "/promise-api/api/v1";
        /// <summary>
        /// The digit separators only group the thousands and do not change the value.
        /// </summary>
        public static long MaxResponseContentBufferSize => 10_485_760;
        
        public static string AuthBaseUrl => "https://translations.vendor.example";
        public static string DemoPromiseUrl => "https://testpromise.vendor.example";
        public static string DemoPromiseWebsiteUrl => DemoPromiseUrl + "?appdemo";
        public static string PromiseKnownEnterpriseIdsPath => PromisePath + "/config/getknownenterpriseids";
        public static string SettingsUrl => "https://vendor.example/fileadmin/promise/App/Settings/settings.json";
        public static string TranslationsUrl => "https://www.vendor.example/fileadmin/promise/App/Languages/translations.json";
        public static string IosVersionUrl => "https://translations.vendor.example/iosversion/api/v1/getappversion?appname=promise";

        public static TimeSpan Timeout { get; } = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Built from the Xamarin.Essentials app data directory, so it points to storage that
        /// belongs to the app on each platform.
        /// </summary>
        public static string DatabasePath { get; } = System.IO.Path.Combine(FileSystem.AppDataDirectory, "Promise2020_v2.db3");

        /// <summary>
        /// The only mutable member. It is null until some code assigns it.
        /// </summary>
        public static string ImageSystemPath;
    }
}
