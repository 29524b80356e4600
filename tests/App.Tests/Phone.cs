using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Timers;
using ProMISe;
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
        private readonly HashSet<SendService> sendServices = new HashSet<SendService>();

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

        /// <summary>
        /// Signed in as the demo user, past the first start's splash.
        /// </summary>
        public static Phone Demo() => Start().Do("tap DemoButton", "tap EnterButton", "no");

        /// <summary>
        /// The text of the named label, or null when it is not on the screen.
        /// </summary>
        public string Label(string name) =>
            Show().FirstOrDefault(line => line.StartsWith($"label [{name}] "))?.Substring(name.Length + 9);

        public List<string> Show() => Host.Read(() => Host.Screen());

        public Phone Do(params string[] commands)
        {
            foreach (string command in commands)
            {
                Host.Execute(command);
                SendService sendService = ((ProMISe.App)Host.Application).Context.GetSendService();
                if (sendService != null)
                {
                    sendServices.Add(sendService);
                }
            }
            return this;
        }

        /// <summary>
        /// The app's process ends: its send timers stop with it, and the machine's network is its own again.
        /// </summary>
        public void Dispose()
        {
            sendServices.Add(((ProMISe.App)Host.Application).Context.GetSendService());
            foreach (SendService sendService in sendServices.Where(service => service != null))
            {
                var timer = (Timer)typeof(SendService).GetField("timer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(sendService);
                timer.Elapsed -= (ElapsedEventHandler)Delegate.CreateDelegate(typeof(ElapsedEventHandler), sendService, "TimerElapsed");
                timer.Stop();
            }
            Machine.Interfaces = NetworkInterface.GetAllNetworkInterfaces;
            Com.Google.Android.Play.Core.Appupdate.AppUpdateManagerFactory.OfferImmediateUpdate = false;
            Host.Dispose();
        }
    }
}
