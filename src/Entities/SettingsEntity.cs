/*
 * Stores app settings as a single database row. Find() with no argument reads the row keyed 0
 * through the inherited Find(int), so saved settings must carry Id 0 to be found. Trees,
 * translations, user settings and branding images are kept as serialized strings beside the plain
 * fields.
 */
using ProMISe.Custom;
using Newtonsoft.Json;
using ProMISe.Database.Entities;
using SQLite;

namespace ProMISe.Entities
{
    /// <summary>
    /// Settings of the app
    /// </summary>
    public class SettingsEntity : Entity<SettingsEntity>, Database.Entities.IEntity
    {
        /// <summary>
        /// Id is the primary key, stored in a column named id.
        /// </summary>
        [PrimaryKey, Column("id")]
        public int Id { get; set; }
        public int TreeVersion { get; set; }
        public string SerializedTree { get; set; }

        public int? UserId { get; set; }
        public string Username { get; set; }
        public string Enterprise { get; set; }
        public string AccessPoint { get; set; }
        public string PromiseUrl { get; set; }
        public string SettingsUrl { get; set; }
        public bool IsWifiOnly { get; set; }
        /// <summary>
        /// Defaults to true on a new instance.
        /// </summary>
        public bool ShowEnterSplash { get; set; } = true;
        public string TrustSecret { get; set; }
        public string JwtToken { get; set; }
        public string RefreshToken { get; set; }

        // Languages and translations
        public string SerializedTranslationsByLocale { get; set; }
        public string SerializedAppLanguages { get; set; }
        public int? PreferredLanguageId { get; set; }
        public string TwoLetterLanguage { get; set; }

        public bool DemoMode { get; set; }

        // Settings values
        public string SerializedUserSettings { get; set; }
        /// <summary>
        /// The three image ids start at -1 until they are assigned.
        /// </summary>
        public int ImageLogoId { get; set; } = -1;
        
        public int ImageBackgroundId { get; set; } = -1;

        public int ImageSplashId { get; set; } = -1;

        //Branding images
        public string SerializedLogo { get; set; }
        public string SerializedBackground { get; set; }
        public string SerializedSplash { get; set; }

        public static SettingsEntity Find()
        {
            return Find(0);
        }
    }
}
