// Stand-in for Mono.Android: only the members the app's Droid/ head and PhotoManager call.
using System;
using System.IO;

namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }
    }
}

namespace Android.Content
{
    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public class ContentResolver : Java.Lang.Object
    {
    }

    public abstract class Context : Java.Lang.Object
    {
        public ContentResolver ContentResolver { get; } = new ContentResolver();

        /// <summary>
        /// The app's own folder for files of the given type, made on use.
        /// </summary>
        public Java.IO.File GetExternalFilesDir(string type)
        {
            return new Java.IO.File(Directory.CreateDirectory(Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "files", type ?? "")).FullName);
        }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        Tiramisu = 33
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always reports API level 33 here, whereas Android reports the device's own level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// The device's id is made once and kept in the app's data, as a device keeps it.
            /// </summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                string file = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "secure_" + name);
                if (!System.IO.File.Exists(file))
                {
                    System.IO.File.WriteAllText(file, Guid.NewGuid().ToString("N").Substring(0, 16));
                }
                return System.IO.File.ReadAllText(file);
            }
        }
    }
}

namespace Android.App
{
    public class Application : Android.Content.Context
    {
        public static Android.Content.Context Context { get; } = new Application();
    }

    /// <summary>
    /// The host runs the lifecycle through the Perform methods, as Android does.
    /// </summary>
    public class Activity : Android.Content.Context
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        public void PerformCreate(Android.OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);

        public void PerformResume() => OnResume();

        public void PerformPause() => OnPause();
    }

    /// <summary>
    /// A dialog on the console screen: the host prints it and `yes`/`no` press its positive or
    /// negative button.
    /// </summary>
    public class AlertDialog : Java.Lang.Object
    {
        private readonly System.Collections.Generic.Dictionary<int, (string Text, EventHandler<Android.Content.DialogClickEventArgs> Handler)> buttons =
            new System.Collections.Generic.Dictionary<int, (string, EventHandler<Android.Content.DialogClickEventArgs>)>();
        private string title;
        private string message;

        public void SetTitle(string title) => this.title = title;

        public void SetMessage(string message) => this.message = message;

        public void SetButton(int whichButton, string text, EventHandler<Android.Content.DialogClickEventArgs> handler)
        {
            buttons[whichButton] = (text, handler);
        }

        public void Show()
        {
            string Text(Android.Content.DialogButtonType type) => buttons.TryGetValue((int)type, out var button) ? button.Text : "";
            Stubs.Host.AndroidHost.Current.Open(new Stubs.Host.Prompt(
                $"DIALOG {title}: {message} [{Text(Android.Content.DialogButtonType.Positive)}/{Text(Android.Content.DialogButtonType.Negative)}]",
                yes => Press(yes ? Android.Content.DialogButtonType.Positive : Android.Content.DialogButtonType.Negative)));
        }

        public void Dismiss()
        {
            Stubs.Host.AndroidHost.Current.Print("DIALOG dismissed");
        }

        private void Press(Android.Content.DialogButtonType type)
        {
            if (buttons.TryGetValue((int)type, out var button))
            {
                button.Handler?.Invoke(this, new Android.Content.DialogClickEventArgs((int)type));
            }
        }

        public class Builder
        {
            public Builder(Android.Content.Context context)
            {
            }

            public AlertDialog Create() => new AlertDialog();
        }
    }
}
