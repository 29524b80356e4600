// Stand-in for Xamarin.Essentials (the served package throws off a device): only the members the
// app calls, answered from this machine and the console screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>
        /// APP_DATA_DIR, else a folder in the user's local data; made on use.
        /// </summary>
        public static string AppDataDirectory => Directory.CreateDirectory(
            Environment.GetEnvironmentVariable("APP_DATA_DIR")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "app-data")).FullName;
    }

    public enum NetworkAccess
    {
        Local,
        Internet
    }

    public static class Connectivity
    {
        /// <summary>
        /// Internet when an interface other than the loopback is up.
        /// </summary>
        public static NetworkAccess NetworkAccess => Stubs.Host.Machine.UpInterfaces().Any() ? NetworkAccess.Internet : NetworkAccess.Local;
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Granted
    }

    /// <summary>
    /// A request asks yes/no on the console screen once; the answer is kept in the app's data.
    /// </summary>
    public static class Permissions
    {
        public abstract class BasePermission
        {
        }

        public class Camera : BasePermission
        {
        }

        public class StorageRead : BasePermission
        {
        }

        public class StorageWrite : BasePermission
        {
        }

        private static string StatusFile<T>() => Path.Combine(FileSystem.AppDataDirectory, "permission_" + typeof(T).Name);

        public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePermission, new()
        {
            string file = StatusFile<T>();
            return Task.FromResult(File.Exists(file) ? Enum.Parse<PermissionStatus>(File.ReadAllText(file)) : PermissionStatus.Unknown);
        }

        public static async Task<PermissionStatus> RequestAsync<T>() where T : BasePermission, new()
        {
            PermissionStatus status = await CheckStatusAsync<T>();
            if (status == PermissionStatus.Granted)
            {
                return status;
            }

            status = await Stubs.Host.AndroidHost.Current.AskPermission($"PERMISSION allow {typeof(T).Name}? [yes/no]")
                ? PermissionStatus.Granted : PermissionStatus.Denied;
            File.WriteAllText(StatusFile<T>(), status.ToString());
            return status;
        }
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string name;

        private DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => name == other.name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => name?.GetHashCode() ?? 0;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);

        public override string ToString() => name;
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public static class VersionTracking
    {
        /// <summary>
        /// The version of the app the host runs.
        /// </summary>
        public static string CurrentVersion => Stubs.Host.AndroidHost.Current?.AppVersion ?? "1.0.0";
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            Stubs.Host.AndroidHost.Current.Print("OPEN URL " + uri);
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Stubs.Host.AndroidHost.Current.Print("OPEN URL " + uri);
            return Task.CompletedTask;
        }
    }
}

namespace Stubs.Host
{
    /// <summary>
    /// This machine's network, as the connectivity stand-ins see it; a test may replace it.
    /// </summary>
    public static class Machine
    {
        public static Func<IEnumerable<NetworkInterface>> Interfaces { get; set; } = NetworkInterface.GetAllNetworkInterfaces;

        public static IEnumerable<NetworkInterface> UpInterfaces() => Interfaces()
            .Where(i => i.OperationalStatus == OperationalStatus.Up && i.NetworkInterfaceType != NetworkInterfaceType.Loopback);
    }
}
