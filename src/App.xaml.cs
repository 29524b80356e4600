/*
 * Builds the app at startup and forwards start and resume events to one shared Context.
 */
using ProMISe.Custom;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ProMISe
{
    public partial class App : Application
    {
        /// <summary>
        /// Static, so any code can reach it once the constructor has run.
        /// </summary>
        public static IDeviceStrings DeviceStrings { get; private set; }
        public Context Context { get; }
        public App(IDeviceStrings deviceStringsImpl)
        {
            DeviceStrings = deviceStringsImpl;

            InitializeComponent();
            Util.ApplyTheme(Util.GetDefaultTheme());
            Logger.Log($"App: Initializing", ".ctor");

            // The database is opened and initialized before the Context is built and loaded.
            DatabaseManager.OpenDatabase();
            DatabaseManager.InitializeDatabase();

            Context = new Context();
            MainPage = Context.Load();
        }

        /// <summary>
        /// Start and resume both call AppResumed, while sleep does nothing.
        /// </summary>
        protected override void OnStart()
        {
            Context.AppResumed();
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
            Context.AppResumed();
        }
    }
}
