// Stand-in for Android.Media.ExifInterface and the Orientation values: reads the EXIF tags of a picture through
// MetadataExtractor.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MetadataExtractor;
using Directory = MetadataExtractor.Directory;
using MetadataExtractor.Formats.Exif;

namespace Android.Media
{
    public enum Orientation
    {
        Undefined = 0,
        Normal = 1,
        FlipHorizontal = 2,
        Rotate180 = 3,
        FlipVertical = 4,
        Transpose = 5,
        Rotate90 = 6,
        Transverse = 7,
        Rotate270 = 8
    }

    public partial class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";

        public const string TagImageWidth = "ImageWidth";

        public const string TagImageLength = "ImageLength";

        private readonly IReadOnlyList<Directory> directories;

        /// <summary>Throws when the file can't be opened; a file without EXIF has no tags.</summary>
        public ExifInterface(string filename)
        {
            using (var stream = File.OpenRead(filename))
            {
                directories = Read(stream);
            }
        }

        public ExifInterface(Stream inputStream)
        {
            directories = Read(inputStream);
        }

        private static IReadOnlyList<Directory> Read(Stream stream)
        {
            try
            {
                return ImageMetadataReader.ReadMetadata(stream);
            }
            catch (ImageProcessingException)
            {
                return new Directory[0];
            }
        }

        public int GetAttributeInt(string tag, int defaultValue)
        {
            // Only these three tags are read, and only from IFD0 directories. Any other tag gives
            // the default here, while Android's ExifInterface knows many more tags.
            int type = tag == TagOrientation ? ExifDirectoryBase.TagOrientation
                : tag == TagImageWidth ? ExifDirectoryBase.TagImageWidth
                : tag == TagImageLength ? ExifDirectoryBase.TagImageHeight : -1;
            foreach (var directory in directories.OfType<ExifIfd0Directory>())
            {
                if (directory.TryGetInt32(type, out int value))
                {
                    return value;
                }
            }
            return defaultValue;
        }
    }
}
