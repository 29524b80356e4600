/*
 * Gets photos from the device gallery or camera through the Plugin.Media cross-platform API, first
 * asking for camera and storage permissions through the shared PermissionManager. Both entry
 * points hide the update alert on the shared Context before prompting. Both ask for images scaled
 * to at most 1280 pixels in width and height at compression quality 50. Picking returns the image
 * bytes, while taking a photo returns the saved file path. A denied permission, a cancelled picker
 * or a MediaPermissionException yields null.
 */
using System;
using System.Threading.Tasks;

using Plugin.Media;
using Plugin.Media.Abstractions;

using System.IO;

using ProMISe.Custom;

namespace ProMISe
{
    public class PhotoManager
    {
        readonly Context context;
        readonly PermissionManager permissionManager;

        public PhotoManager(PermissionManager permissionManager, Context context)
        {
            this.context = context;
            this.permissionManager = permissionManager;
        }

        public async Task<byte[]> PickPhoto()
        {
            // This is done first, so it holds even when a permission check below returns early.
            context.ShowUpdate = UpdateAlert.Hide;
            if (await CheckReadWritePermissions() == false)
            {
                return null;
            }

            try
            {
                using var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 1280,
                    CompressionQuality = 50
                });

                // Null when the user cancels the picker.
                if (file == null)
                {
                    return null;
                }

                using Stream stream = file.GetStreamWithImageRotatedForExternalStorage();
                byte[] bytes = new byte[stream.Length];
                // Reads until the buffer is full; the length is cast to int, so the stream must be
                // under 2 GB.
                await stream.ReadExactlyAsync(bytes, 0, (int)stream.Length);

                return bytes;
            }
            catch (MediaPermissionException)
            {
                return null;
            }
        }

        public async Task<string> TakePhoto()
        {
            context.ShowUpdate = UpdateAlert.Hide;
            if (await CheckCameraPermission() == false)
            {
                return null;
            }

            if (await CheckReadWritePermissions() == false)
            {
                return null;
            }

            // Declared outside the try so that only the capture call's MediaPermissionException is
            // caught.
            MediaFile file;
            try
            {
                file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 1280,
                    CompressionQuality = 50
                });
            }
            catch (MediaPermissionException)
            {
                return null;
            }

            if (file == null)
            {
                return null;
            }

            Logger.Log("Took photo, bytes: " + file.Path);

            // The caller gets the file path, not the bytes, unlike PickPhoto.
            return file.Path;
        }

        private async Task<bool> CheckReadWritePermissions()
        {
            // On Android 13 (API 33, Tiramisu) and later, the storage permissions are skipped and
            // treated as granted. The && short-circuits, so the Android SDK version is read only
            // on Android.
            if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Android
                    && Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Tiramisu)
            {
                return true;
            }

            // Write permission is requested first. Read is requested only when write was granted,
            // so a denied write returns false without a second prompt.
            var result = await permissionManager.CheckAndRequestStorageWritePermission() == Xamarin.Essentials.PermissionStatus.Granted;

            if (result)
            {
                result = await permissionManager.CheckAndRequestStorageReadPermission() == Xamarin.Essentials.PermissionStatus.Granted;
            }

            return result;
        }

        private async Task<bool> CheckCameraPermission()
        {
            return await permissionManager.CheckAndRequestCameraPermission() == Xamarin.Essentials.PermissionStatus.Granted;
        }
    }
}
