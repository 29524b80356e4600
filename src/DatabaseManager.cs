/*
 * Owns the app's single static SQLite connection and the setup and teardown of its tables.
 * OpenDatabase must run before InitializeDatabase or any other member that uses Connection.
 * InitializeDatabase creates the five entity tables and seeds one settings row and one
 * user-settings row when none is found. ClearDatabase removes every row, closes the connection and
 * deletes the database file, so OpenDatabase has to run again before further use. The translations
 * loader reads an embedded resource and does not touch the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using ProMISe.Database.Entities;
using ProMISe.Entities;
using SQLite;
using ProMISe.Custom;
using Newtonsoft.Json;

namespace ProMISe
{
    public static class DatabaseManager
    {
        public static SQLiteConnection Connection { get; private set; }

        public static void OpenDatabase()
        {
            Logger.Log(Constants.DatabasePath, "OpenDatabase");

            // Creates a new SQLiteConnection with the given file path and read/write mode
            Connection = new SQLiteConnection(Constants.DatabasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, true);
        }

        public static void InitializeDatabase()
        {
            // Creates tables in the database if the don't already exist
            Connection.CreateTables(CreateFlags.None,
                typeof(SettingsEntity),
                typeof(EventEntity),
                typeof(PhotoEntity),
                typeof(ContactEntity),
                typeof(UserSettingsEntity));

            // Create new SettingsEntity record and save on default variables
            if (SettingsEntity.Find() == null)
            {
                // Seeding only when Find returns null keeps repeated calls from inserting another
                // row with Id 0.
                var settings = new SettingsEntity { Id = 0 };
                settings.Insert();
            }

            // Create new UserSettingEntity and save on default variables
            if (UserSettingsEntity.Find() == null)
            {
                var userSettings = new UserSettingsEntity { Id = 0 };
                userSettings.Insert();
            }
        }
        

        public static Dictionary<string, Dictionary<string, string>> GetTranslationsFromAssembly()
        {
            Assembly assembly = typeof(DatabaseManager).GetTypeInfo().Assembly;
            // Single throws unless exactly one embedded resource name ends with
            // "translations.json".
            string resourceName = assembly.GetManifestResourceNames().Single(str => str.EndsWith("translations.json"));

            using Stream stream = assembly.GetManifestResourceStream(resourceName);

            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            using var reader = new StreamReader(stream);
            string json = reader.ReadToEnd();
            // The JSON must be an object of objects whose innermost values are strings, which
            // gives a two-level lookup.
            return JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(json);
        }

        public static void DeletePhotoEntities(List<PhotoEntity> photoEntities)
        {
            foreach (PhotoEntity photo in photoEntities)
            {
                Logger.Log($"Deleting photo entity {photo.Id} with parent id: {photo.EventId}", "DeletePhotoEntities");
                
                // Delete DTO from database
                photo.Delete();
            }
        }

        public static void ClearDatabase()
        {
            // Each photo's own Delete runs first, one by one, before the table-wide DeleteAll
            // calls below clear the remaining rows.
            DeletePhotoEntities(PhotoEntity.List());
            
            Connection.DeleteAll<PhotoEntity>();
            Connection.DeleteAll<EventEntity>();
            Connection.DeleteAll<SettingsEntity>();
            Connection.DeleteAll<ContactEntity>();
            Connection.DeleteAll<UserSettingsEntity>();
            // The connection is closed before the file is deleted; after this, Connection stays
            // closed until OpenDatabase runs again.
            Connection.Close();

            if (File.Exists(Constants.DatabasePath))
            {
                File.Delete(Constants.DatabasePath);
                Logger.Log("Database deleted.", "ClearDatabase");
            }
        }
        
        public static void ShowDatabase()
        {
            // Builds one log entry that holds every event row and every photo row.
            var sb = new StringBuilder();
            sb.AppendLine("Database events:");

            // Loop over all event records
            var events = Connection.Table<EventEntity>().ToList();
            foreach (var ev in events)
            {
                // Print primary key, start time, end time, path, description and draft flag
                sb.AppendLine($"id: {ev.Id}, startTime:{ev.StartTime}, endTime:{ev.EndTime}, path:{ev.Path}, description:{ev.Description}, draft: {ev.IsDraft}");
            }

            sb.AppendLine("Database photos:");

            // Loop over all photo records
            var photos = Connection.Table<PhotoEntity>().ToList();
            foreach (var photo in photos)
            {
                // Print primary key, isBase64 flag and event id
                sb.AppendLine($"id: {photo.Id}, is bin: {photo.IsBase64}, eventId: {photo.EventId}");
            }

            Logger.Log(sb.ToString(), "ShowDatabase");
        }
    }
}
