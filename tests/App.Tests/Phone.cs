using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ProMISe.Droid;
using Stubs.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests
{
    /// <summary>
    /// MainActivity launched through the host, as the launcher does, with the app's data in one
    /// folder for the whole test run.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        public static readonly string AppData = Path.Combine(Path.GetTempPath(), "app-tests-" + Environment.ProcessId);

        static Phone()
        {
            Environment.SetEnvironmentVariable("APP_DATA_DIR", AppData);
        }

        private readonly StringWriter output = new StringWriter();

        private Phone(bool emptyAppData, string culture)
        {
            if (emptyAppData && Directory.Exists(AppData))
            {
                Directory.Delete(AppData, true);
            }
            Host = new AndroidHost(output, CultureInfo.GetCultureInfo(culture));
            Host.Launch(new MainActivity());
        }

        public AndroidHost Host { get; }

        /// <summary>
        /// Everything the screen printed so far.
        /// </summary>
        public string Output => output.ToString();

        public static Phone Start(bool emptyAppData = true, string culture = "en-US") => new Phone(emptyAppData, culture);

        public List<string> Show() => Host.Read(() => Host.Screen());

        public Phone Do(params string[] commands)
        {
            foreach (string command in commands)
            {
                Host.Execute(command);
            }
            return this;
        }

        public void Dispose() => Host.Dispose();
    }
}
