/*
 * Changes the test server's JSON data file for the length of a using block. The constructor keeps
 * the file's text, lets the callback edit the parsed object and writes the result back, and
 * Dispose writes the kept text again. Nested changes undo in reverse order, each back to the text
 * it found. The file is located once per process.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace App.Tests
{
    /// <summary>
    /// The server stand-in's data file, which it reads on every request; a change is undone on
    /// dispose.
    /// </summary>
    public sealed class ServerData : IDisposable
    {
        private static readonly string DataFile = FindDataFile();
        private readonly string original;

        private ServerData(Action<JObject> change)
        {
            original = File.ReadAllText(DataFile);
            JObject data = JObject.Parse(original);
            change(data);
            File.WriteAllText(DataFile, data.ToString());
        }

        public static ServerData Change(Action<JObject> change) => new ServerData(change);

        /// <summary>
        /// This throws when no user has exactly this email, and the comparison is case-sensitive.
        /// </summary>
        public static JObject User(JObject data, string email) =>
            (JObject)data["users"].First(user => (string)user["email"] == email);

        public void Dispose() => File.WriteAllText(DataFile, original);

        private static string FindDataFile()
        {
            // The search starts in the test binaries' folder and climbs to the root, so the file
            // is found wherever the build puts the output. It throws when no ancestor holds it.
            for (var folder = new DirectoryInfo(AppContext.BaseDirectory); folder != null; folder = folder.Parent)
            {
                string file = Path.Combine(folder.FullName, "stubs", "server", "data.json");
                if (File.Exists(file))
                {
                    return file;
                }
            }
            throw new FileNotFoundException("stubs/server/data.json");
        }
    }
}
