// Stand-ins for Plugin.Media, Plugin.Connectivity, Plugin.Messaging and Xamarin.CommunityToolkit:
// only the members the app calls. The camera and gallery ask the console screen for an image file.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        MaxWidthHeight
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int? MaxWidthHeight { get; set; }
        public int CompressionQuality { get; set; } = 100;
    }

    public class StoreCameraMediaOptions : PickMediaOptions
    {
    }

    public class MediaPermissionException : Exception
    {
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>
        /// Gives the file's bytes unchanged; the plugin rotates the image by its orientation data.
        /// </summary>
        public Stream GetStreamWithImageRotatedForExternalStorage() => new MemoryStream(File.ReadAllBytes(Path));

        public void Dispose()
        {
        }
    }

    public interface IMedia
    {
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    using Plugin.Media.Abstractions;

    public static class CrossMedia
    {
        public static IMedia Current { get; } = new ConsoleMedia();

        /// <summary>
        /// `file PATH` on the console screen gives the image; `file` alone cancels.
        /// </summary>
        private class ConsoleMedia : IMedia
        {
            /// <summary>
            /// The options are ignored, so no resizing or compression is applied as the plugin
            /// would.
            /// </summary>
            public async Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
            {
                string path = await Stubs.Host.AndroidHost.Current.AskFile("GALLERY");
                return path == null ? null : new MediaFile(path);
            }

            /// <summary>
            /// The photo is saved in the app's pictures folder, as the camera does.
            /// </summary>
            public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                string path = await Stubs.Host.AndroidHost.Current.AskFile("CAMERA");
                if (path == null)
                {
                    return null;
                }

                string folder = Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures).AbsolutePath;
                string photo = System.IO.Path.Combine(folder, $"IMG_{DateTime.Now:yyyyMMdd_HHmmss_fff}{System.IO.Path.GetExtension(path)}");
                // Copies the chosen file unchanged; the options are ignored, unlike the plugin's
                // resizing and compression.
                File.Copy(path, photo);
                return new MediaFile(photo);
            }
        }
    }
}

namespace Plugin.Connectivity.Abstractions
{
    public enum ConnectionType
    {
        WiFi,
        Desktop,
        Other
    }

    public interface IConnectivity
    {
        IEnumerable<ConnectionType> ConnectionTypes { get; }
    }
}

namespace Plugin.Connectivity
{
    using Plugin.Connectivity.Abstractions;

    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new MachineConnectivity();

        private class MachineConnectivity : IConnectivity
        {
            public IEnumerable<ConnectionType> ConnectionTypes => Stubs.Host.Machine.UpInterfaces()
                .Select(i => i.NetworkInterfaceType switch
                {
                    NetworkInterfaceType.Wireless80211 => ConnectionType.WiFi,
                    NetworkInterfaceType.Ethernet => ConnectionType.Desktop,
                    _ => ConnectionType.Other
                })
                .ToList();
        }
    }
}

namespace Plugin.Messaging
{
    public interface IPhoneCallTask
    {
        bool CanMakePhoneCall { get; }

        void MakePhoneCall(string number, string name = null);
    }

    public interface IMessaging
    {
        IPhoneCallTask PhoneDialer { get; }
    }

    public static class CrossMessaging
    {
        public static IMessaging Current { get; } = new ConsoleMessaging();

        private class ConsoleMessaging : IMessaging, IPhoneCallTask
        {
            public IPhoneCallTask PhoneDialer => this;

            /// <summary>
            /// Always true here; the plugin checks that the device can place calls.
            /// </summary>
            public bool CanMakePhoneCall => true;

            public void MakePhoneCall(string number, string name = null)
            {
                Stubs.Host.AndroidHost.Current.Print($"CALL {name} {number}");
            }
        }
    }
}

namespace Xamarin.CommunityToolkit.ObjectModel
{
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
            {
                return false;
            }

            backingStore = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}

namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static void Init()
        {
        }
    }
}
