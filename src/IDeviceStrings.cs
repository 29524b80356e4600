using System.Globalization;

namespace ProMISe
{
    /// <summary>
    /// Device values the shared code needs from the platform head.
    /// </summary>
    public interface IDeviceStrings
    {
        string GetDeviceId();

        CultureInfo GetLocale();
    }
}
