using System.IO;
using Xamarin.Forms;

namespace ProMISe.Custom
{
    internal static class ImageUtils
    {
        /// <summary>
        /// Couvert byte array to Image on another type of source
        /// </summary>
        public static Image ConvertBytesToImage(byte[] bytes, int height)
        {
            // The factory builds a new MemoryStream on each load, so the image can be decoded
            // again. The array is not copied.
            return new Image
            {
                Source = ImageSource.FromStream(() => new MemoryStream(bytes)),
                HeightRequest = height
            };
        }

        /// <summary>
        /// Create an Image from a certain path.
        /// </summary>
        public static Image ImageFromPath(string path, int height)
        {
            // Getting an image from the given path.
            return new Image
            {
                Source = ImageSource.FromFile(path),
                HeightRequest = height
            };
        }
    }
}
