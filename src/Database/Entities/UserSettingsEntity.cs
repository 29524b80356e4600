/*
 * Single settings record stored through the Entity base. It redeclares Id without AutoIncrement so
 * the row keeps a fixed key.
 */
using SQLite;

namespace ProMISe.Database.Entities
{
    public class UserSettingsEntity : Entity<UserSettingsEntity>, IEntity
    {
        [PrimaryKey]
        [Column("id")]
        public new int Id { get; set; }

        public string StoreVersionIOS { get; set; }

        public string StoreVersionAndroid { get; set; }

        public int ImageLogoId { get; set; }

        public int ImageBackgroundId { get; set; }

        public int ActiveTreeVersion { get; set; }

        public string UserAccesspoint { get; set; }

        public string LogoUrl { get; set; }

        public int MaxPhotos { get; set; }

        public string Title { get; set; }

        public string NavigationBarColor { get; set; }

        /// <summary>
        /// Looks up the row stored under key 0 and returns null when no such row exists.
        /// </summary>
        public static UserSettingsEntity Find()
        {
            return Find(0);
        }
    }
}
