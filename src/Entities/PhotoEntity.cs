/*
 * Stored photo whose Data holds either base64 image bytes or a file name, with IsBase64 recording
 * which. File names resolve under Constants.ImageSystemPath. Source and Base64 read from whichever
 * storage is in use, and Delete also removes the file of a file-backed photo. Members marked
 * Ignore are computed rather than stored as columns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ProMISe.Custom;
using ProMISe.Database.Entities;
using SQLite;
using Xamarin.Forms;

namespace ProMISe.Entities
{
    public class PhotoEntity : Entity<PhotoEntity>, IEntity
    {
        public int? EventId { get; set; }

        public string Data { get; set; }

        public bool IsBase64 { get; set; }

        [Ignore]
        public string SystemPath
        {
            // Only the file-name part of Data is used, so Data "a/b/x.jpg" resolves to
            // ImageSystemPath combined with "x.jpg".
            get { return System.IO.Path.Combine(Constants.ImageSystemPath, System.IO.Path.GetFileName(Data)); }
        }

        [Ignore]
        public string Path
        {
            get
            {
                if (!File.Exists(SystemPath))
                {
                    throw new FileNotFoundException("File [" + SystemPath + "] does not exist");
                }
                return SystemPath;
            }
            set
            {
                Logger.Log(Constants.ImageSystemPath, "Path");
                // Stores only the file name and leaves IsBase64 as it was.
                Data = System.IO.Path.GetFileName(value);
            }
        }

        [Ignore]
        public byte[] Bytes
        {
            get { return Convert.FromBase64String(Data); }
            set
            {
                // Marks the photo as base64 so Source, Base64 and Delete treat Data as encoded
                // bytes instead of a file name.
                IsBase64 = true;
                Data = Convert.ToBase64String(value);
            }
        }

        [Ignore]
        public ImageSource Source
        {
            get
            {
                if (IsBase64)
                {
                    // The lambda builds a new stream each time the image source asks for one.
                    return ImageSource.FromStream(() => new MemoryStream(Bytes));
                }
                return ImageSource.FromStream(() => new MemoryStream(File.ReadAllBytes(Path)));
            }
        }

        [Ignore]
        public string Base64
        {
            get
            {
                if (IsBase64)
                {
                    // The JPEG data-URI prefix is added whatever the stored format is.
                    return "data:image/jpeg;base64," + Data;
                }
                return "data:image/jpeg;base64," + Convert.ToBase64String(File.ReadAllBytes(Path));
            }
        }

        public static List<PhotoEntity> List(EventEntity e)
        {
            return Table().Where(p => p.EventId == e.Id).ToList();
        }

        /// <summary>
        /// Because this hides the base Delete, a call made through an Entity&lt;PhotoEntity&gt;
        /// reference runs the base version and leaves the file on disk.
        /// </summary>
        public new bool Delete()
        {
            if (!IsBase64)
            {
                try
                {
                    Logger.Log("Deleting: " + SystemPath, "Delete");
                    // Path throws FileNotFoundException when the file is missing. The empty catch
                    // swallows that and any other error, so the row is still deleted.
                    File.Delete(Path);
                }
                catch (Exception)
                {
                }
            }
            return Connection.Delete(this) != 0;
        }
    }
}
