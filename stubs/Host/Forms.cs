// Stand-in for the Xamarin.Forms Android platform (Forms.Init, FormsAppCompatActivity and the
// platform services a renderer would give): the console screen of AndroidHost takes the renderer's
// place.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new Stubs.Host.PlatformServices();
            Device.Info = new Stubs.Host.ScreenInfo();
            DependencyService.Register<ISystemResourcesProvider, Stubs.Host.SystemResourcesProvider>();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Shows the loaded application on the console screen and turns the activity's lifecycle into
    /// the application's start, sleep and resume.
    /// </summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application application;
        private bool started;

        protected void LoadApplication(Application application)
        {
            this.application = application;
            Stubs.Host.AndroidHost.Current.Show(application);
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (started)
            {
                application.SendResume();
                return;
            }
            started = true;
            application.SendStart();
        }

        protected override void OnPause()
        {
            base.OnPause();
            application.SendSleep();
        }
    }
}

namespace Stubs.Host
{
    using Xamarin.Forms;

    public class ScreenInfo : DeviceInfo
    {
        /// <summary>
        /// Fixed values, where Android reads the display's metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(AndroidHost.ScreenWidth, AndroidHost.ScreenHeight);

        public override double ScalingFactor => 3;
    }

    public class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary, so the Device.Styles keys that the Android provider fills are not
        /// found here.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// Animations run to their end at once, in steps of one frame.
    /// </summary>
    public class ImmediateTicker : Ticker
    {
        private bool enabled;

        /// <summary>
        /// Unlike a frame-timed ticker, this loops on the caller's thread, advancing 16 ms per
        /// signal, until a signal handler calls DisableTimer.
        /// </summary>
        protected override void EnableTimer()
        {
            enabled = true;
            while (enabled)
            {
                SendSignals(16);
            }
        }

        protected override void DisableTimer()
        {
            enabled = false;
        }
    }

    public class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !AndroidHost.Current.IsUiThread;

        /// <summary>
        /// Always Light here; Android reports the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => AndroidHost.Current.Post(action);

        public Ticker CreateTicker() => new ImmediateTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        /// <summary>
        /// Android's text sizes in scaled pixels.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Header => 96,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 16,
            NamedSize.Caption => 12,
            _ => 14
        };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            await new HttpClient().GetStreamAsync(uri, cancellationToken);

        /// <summary>
        /// Throws here, where Android gives the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => AndroidHost.Current.Print("OPEN URL " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => AndroidHost.Current.Post(() =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }), null, interval, interval);
        }

        public void QuitApplication()
        {
        }

        /// <summary>
        /// Fixed native sizes, as a renderer would measure them.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            double width;
            double height;
            // Estimates instead of Android measuring: a 10-character Label at size 14 asks 77 wide
            // by 17 high, then each side is capped by its constraint.
            switch (view)
            {
                case Label label:
                    string text = label.Text ?? "";
                    double fontSize = label.FontSize > 0 ? label.FontSize : 14;
                    width = text.Length * fontSize * 0.55;
                    height = text.Split('\n').Length * Math.Round(fontSize * 1.2);
                    break;
                case Button button:
                    width = (button.Text ?? "").Length * 8 + 32;
                    height = 48;
                    break;
                case ListView listView:
                    width = AndroidHost.ScreenWidth;
                    height = 48 * ((System.Collections.IList)((ITemplatedItemsView<Cell>)listView).TemplatedItems).Count;
                    break;
                case Image _:
                    width = 100;
                    height = 100;
                    break;
                default:
                    width = 200;
                    height = 48;
                    break;
            }
            return new SizeRequest(new Size(Math.Min(width, widthConstraint), Math.Min(height, heightConstraint)));
        }
    }
}
