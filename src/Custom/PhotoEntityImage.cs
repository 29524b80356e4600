using ProMISe.Entities;
using Xamarin.Forms;

namespace ProMISe.Custom
{
    /// <summary>
    /// Xamarin Forms Image from an Entity
    /// </summary>
    public class PhotoEntityImage : Image
    {
        public PhotoEntity PhotoEntity { get; }

        /// <summary>
        /// this() runs first, so the 50x50 size and AspectFit apply to every instance.
        /// </summary>
        public PhotoEntityImage(PhotoEntity photoEntity) : this()
        {
            this.PhotoEntity = photoEntity;
            this.Source = photoEntity.Source;
        }
        
        /// <summary>
        /// Create a PhotoEntity from a byte array 
        /// </summary>
        public PhotoEntityImage(byte[] bytes) : this() 
        { 
            this.PhotoEntity = new PhotoEntity { Bytes = bytes };
            this.Source = PhotoEntity.Source;
        }

        /// <summary>
        /// Create a PhotoEntity from a path
        /// </summary>
        public PhotoEntityImage(string path) : this() 
        { 
            this.PhotoEntity = new PhotoEntity { Path = path };
            this.Source = PhotoEntity.Source;
        }

        /// <summary>
        /// Shared thumbnail defaults, applied before each public constructor sets its source.
        /// </summary>
        private PhotoEntityImage()
        {
            this.WidthRequest = 50;
            this.HeightRequest = 50;
            this.Aspect = Aspect.AspectFit;
        }

        /// <summary>
        /// Removes the underlying entity; the view itself stays on screen until the caller takes it
        /// off.
        /// </summary>
        public void Delete()
        {
            PhotoEntity.Delete();
        }
    }
}
