using Android.OS;
using Com.Google.Android.Play.Core.Appupdate;

namespace ProMISe.Droid
{
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Passed to the listener as the request code of the update flow.
        /// </summary>
        private const int UpdateRequest = 1001;

        public App App { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Xamarin.Forms has to be initialized before App is built and loaded.
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            // The camera saves its photos here; PhotoEntity reads them back from this folder.
            Constants.ImageSystemPath = GetExternalFilesDir(Environment.DirectoryPictures).AbsolutePath;
            App = new App(new AndroidDeviceStrings());
            LoadApplication(App);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The update check runs again on every resume for as long as ShowUpdate stays Show.
            if (App.Context.ShowUpdate == UpdateAlert.Show)
            {
                IAppUpdateManager appUpdateManager = AppUpdateManagerFactory.Create(this);
                appUpdateManager.AppUpdateInfo.AddOnSuccessListener(new AppUpdateSuccessListener(appUpdateManager, this, UpdateRequest));
            }
        }
    }
}
