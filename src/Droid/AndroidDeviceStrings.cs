/*
 * Android implementation of IDeviceStrings: the device ID is the Settings.Secure Android ID, and
 * the locale is the current culture.
 */
using Android.Provider;
using System.Globalization;

namespace ProMISe.Droid
{
    class AndroidDeviceStrings : IDeviceStrings
    {
        public string GetDeviceId()
        {
            return Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId);
        }

        public CultureInfo GetLocale()
        {
            return System.Globalization.CultureInfo.CurrentCulture;
        }
    }
}
