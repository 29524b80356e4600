// Stand-in for Play Core's in-app update API: the store answers "no update" unless a test's own
// call offers one through AppUpdateManagerFactory.OfferImmediateUpdate.
using Android.App;
using Com.Google.Android.Play.Core.Install.Model;
using Com.Google.Android.Play.Core.Tasks;

namespace Com.Google.Android.Play.Core.Install.Model
{
    public static class UpdateAvailability
    {
        public const int UpdateNotAvailable = 1;
        public const int UpdateAvailable = 2;
        public const int DeveloperTriggeredUpdateInProgress = 3;
    }

    public static class AppUpdateType
    {
        public const int Immediate = 1;
    }
}

namespace Com.Google.Android.Play.Core.Tasks
{
    public interface IOnSuccessListener
    {
        void OnSuccess(Java.Lang.Object p0);
    }

    public class Task : Java.Lang.Object
    {
        private readonly Java.Lang.Object result;

        public Task(Java.Lang.Object result)
        {
            this.result = result;
        }

        public Task AddOnSuccessListener(IOnSuccessListener listener)
        {
            // Calls the listener at once, before returning; a Play Core task calls it later, once
            // the task completes.
            listener.OnSuccess(result);
            return this;
        }
    }
}

namespace Com.Google.Android.Play.Core.Appupdate
{
    public class AppUpdateInfo : Java.Lang.Object
    {
        private readonly int availability;

        public AppUpdateInfo(int availability)
        {
            this.availability = availability;
        }

        public int UpdateAvailability() => availability;

        public bool IsUpdateTypeAllowed(int appUpdateType) => availability == Install.Model.UpdateAvailability.UpdateAvailable;
    }

    public interface IAppUpdateManager
    {
        Task AppUpdateInfo { get; }

        bool StartUpdateFlowForResult(AppUpdateInfo appUpdateInfo, int appUpdateType, Activity activity, int requestCode);
    }

    public static class AppUpdateManagerFactory
    {
        /// <summary>
        /// Set by a test only: the store then offers an immediate update.
        /// </summary>
        public static bool OfferImmediateUpdate { get; set; }

        public static IAppUpdateManager Create(global::Android.Content.Context context) => new StoreAppUpdateManager();

        private class StoreAppUpdateManager : IAppUpdateManager
        {
            public Task AppUpdateInfo => new Task(new AppUpdateInfo(OfferImmediateUpdate
                ? UpdateAvailability.UpdateAvailable : UpdateAvailability.UpdateNotAvailable));

            public bool StartUpdateFlowForResult(AppUpdateInfo appUpdateInfo, int appUpdateType, Activity activity, int requestCode)
            {
                // Only prints and returns true; no update screen is shown.
                Stubs.Host.AndroidHost.Current.Print($"STORE update flow started (type {appUpdateType}, request {requestCode})");
                return true;
            }
        }
    }
}
