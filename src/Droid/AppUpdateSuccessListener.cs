/*
 * Play Core success callback that takes the AppUpdateInfo from an update check and offers the user
 * an immediate in-app update through a translated dialog. The constructor keeps the update
 * manager, the activity and the request code, and reads the translation table from the app context
 * once. The dialog appears only when an update is available or already in progress and the
 * immediate flow is allowed. Its positive button starts the update flow with the request code, so
 * the result comes back to MainActivity under that code.
 */
using Android.App;
using Android.Content;
using Com.Google.Android.Play.Core.Appupdate;
using Com.Google.Android.Play.Core.Install.Model;
using Com.Google.Android.Play.Core.Tasks;
using Java.Lang;

namespace ProMISe.Droid
{
    public class AppUpdateSuccessListener : Java.Lang.Object, IOnSuccessListener
    {
        private readonly IAppUpdateManager appUpdateManager;
        private readonly MainActivity mainActivity;
        private readonly Translations translations;
        private readonly int updateRequest; 

        public AppUpdateSuccessListener(IAppUpdateManager appUpdateManager, 
            MainActivity mainActivity, 
            int updateRequest)
        {
            this.appUpdateManager = appUpdateManager;
            this.mainActivity = mainActivity;
            this.updateRequest = updateRequest;
            translations = mainActivity.App.Context.Translations;
        }

        public void OnSuccess(Java.Lang.Object p0)
        {
            // Any other result type, null included, is ignored.
            var info = p0 as AppUpdateInfo;
            if (info == null)
            {
                return;
            }

            var updateAvailability = info.UpdateAvailability();
            // The in-progress state is included so that an interrupted immediate update is offered
            // again.
            if (updateAvailability.Equals(UpdateAvailability.UpdateAvailable)
                || updateAvailability.Equals(UpdateAvailability.DeveloperTriggeredUpdateInProgress))
            {
                // Request the update.
                if (info.IsUpdateTypeAllowed(AppUpdateType.Immediate))
                {

                    AlertDialog.Builder builder = new AlertDialog.Builder(mainActivity);

                    // Get the AlertDialog from create()
                    var alert = builder.Create();
                    alert.SetTitle(translations["main_new_version_alert_title"]);
                    alert.SetMessage(translations["main_new_version_alert_message"] + translations["main_new_version_alert_message_android"]);
                    // Cancel just closes the dialog; nothing is stored here.
                    alert.SetButton((int)DialogButtonType.Negative, translations["main_new_version_alert_cancel"], (o, args) =>
                    {
                        alert.Dismiss();
                    });
                    alert.SetButton((int)DialogButtonType.Positive, translations["main_new_version_alert_update"], (o, args) =>
                    {
                        appUpdateManager.StartUpdateFlowForResult(
                                    info,
                                    AppUpdateType.Immediate,
                                    mainActivity,
                                    updateRequest);
                    });
                    alert.Show();
                }
            }
        }
    }
}
