/*
 * Checks and, when allowed, requests the camera, storage-read and storage-write permissions
 * through Xamarin.Essentials, alerting the user on the given page with translated texts. Each of
 * the three methods follows the same steps: return at once when already granted, stop with an
 * alert when iOS reports Denied, and otherwise request the permission. A granted request sets the
 * shared context's ShowUpdate to HideForPermission, and a refused one shows an alert. The returned
 * status is whatever the last check or request gave, so callers must test it for Granted
 * themselves.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;
using ProMISe.Custom;

namespace ProMISe
{
    public class PermissionManager
    {
        private readonly Xamarin.Forms.Page page;
        private readonly Context context;
        private readonly Translations translations;

        public PermissionManager(Xamarin.Forms.Page page, Context context)
        {
            // The page hosts the alerts and the context supplies translations and receives
            // ShowUpdate changes; both are kept for the manager's lifetime.
            this.page = page;
            this.context = context;
            this.translations = context.Translations;
        }

        public async Task<PermissionStatus> CheckAndRequestCameraPermission()
        {
            Logger.Log("Checking camera permission", "CheckAndRequestCameraPermission");

            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Camera>();

            // Granted at check time returns without any alert and without touching
            // context.ShowUpdate.
            if (status == PermissionStatus.Granted)
            {
                return status;
            }
            else if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // Prompt the user to turn on in settings
                // On iOS, once a permission has been denied it may not be requested again from the application
                await page.DisplayAlert(translations["permission_camera_alert_title"], translations["permission_camera_previously_disabled_alert_message"], translations["permission_camera_alert_ok"]);
                // Returns Denied without calling RequestAsync, so no system prompt is shown in
                // this case.
                return status;
            }

            // Reached for any status other than Granted, and for Denied on platforms other than
            // iOS, so on those platforms an earlier Denied still leads to a new request.
            Logger.Log("Requesting permission", "CheckAndRequestCameraPermission");
            status = await Permissions.RequestAsync<Permissions.Camera>();

            if (status == PermissionStatus.Granted)
            {
                // This is the only place the method writes to the shared context.
                context.ShowUpdate = UpdateAlert.HideForPermission;
            }
            else
            {
                Logger.Log("Permission denied", "CheckAndRequestCameraPermission");
                // Any result of the request other than Granted, such as Denied or Restricted, ends
                // with this alert before the status is returned.
                await page.DisplayAlert(translations["permission_camera_alert_title"], translations["permission_camera_usage_alert_message"], translations["permission_camera_alert_ok"]);
            }

            return status;
        }

        public async Task<PermissionStatus> CheckAndRequestStorageReadPermission()
        {
            Logger.Log("Checking read permission", "CheckAndRequestStorageReadPermission");

            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();

            // Same steps as the camera check, with the storage-read permission and its own
            // translation keys.
            if (status == PermissionStatus.Granted)
            {
                return status;
            }
            else if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // Prompt the user to turn on in settings
                // On iOS, once a permission has been denied it may not be requested again from the application
                await page.DisplayAlert(translations["permission_storage_read_alert_title"], translations["permission_storage_read_previously_disabled_alert_message"], translations["permission_storage_read_alert_ok"]);
                return status;
            }

            Logger.Log("Requesting permission", "CheckAndRequestStorageReadPermission");
            status = await Permissions.RequestAsync<Permissions.StorageRead>();

            if (status == PermissionStatus.Granted)
            {
                context.ShowUpdate = UpdateAlert.HideForPermission;
            }
            else
            {
                Logger.Log("Permission denied", "CheckAndRequestStorageReadPermission");
                await page.DisplayAlert(translations["permission_storage_read_alert_title"], translations["permission_storage_read_previously_disabled_alert_message"], translations["permission_storage_read_alert_ok"]);
            }

            return status;
        }

        public async Task<PermissionStatus> CheckAndRequestStorageWritePermission()
        {
            Logger.Log("Checking write permission", "CheckAndRequestStorageWritePermission");

            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();

            // Same steps again, for the storage-write permission.
            if (status == PermissionStatus.Granted)
            {
                return status;
            }
            else if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // Prompt the user to turn on in settings
                // On iOS, once a permission has been denied it may not be requested again from the application
                await page.DisplayAlert(translations["permission_storage_write_alert_title"], translations["permission_storage_write_previously_disabled_alert_message"], translations["permission_storage_write_alert_ok"]);
                return status;
            }

            Logger.Log("Requesting permission", "CheckAndRequestStorageWritePermission");
            status = await Permissions.RequestAsync<Permissions.StorageWrite>();

            if (status == PermissionStatus.Granted)
            {
                // As with the other permissions, only a newly granted request sets ShowUpdate to
                // HideForPermission.
                context.ShowUpdate = UpdateAlert.HideForPermission;
            }
            else
            {
                Logger.Log("Permission denied", "CheckAndRequestStorageWritePermission");
                await page.DisplayAlert(translations["permission_storage_write_alert_title"], translations["permission_storage_write_previously_disabled_alert_message"], translations["permission_storage_write_alert_ok"]);
            }

            return status;
        }
    }
}
