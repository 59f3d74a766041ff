/*
 * Measures an image's displayed width and height. The image is located on disk through RealPath
 * and decoded for its bounds only. Width and height are swapped when the EXIF orientation is a
 * quarter turn. Any exception while measuring yields an empty Resolution instead of propagating to
 * the caller.
 */
using Android.Graphics;
using Android.Net;
using Android.Provider;
using Ghost.Shared.Core;
using Android.Media;
using Ghost.Droid.Util;
using Java.IO;
using File = Java.IO.File;

namespace Ghost.Droid.Core
{
    public class ImageResolution
    {
        private readonly Uri uri;

        public ImageResolution (Uri uri)
        {
            this.uri = uri;
        }

        public Resolution Get ()
        {
            try
            {
                var fromFile = FindFromFile();

                if (fromFile != null)
                {
                    // Quarter-turn orientations swap the axes so the result matches how the image
                    // is shown. For example, a file stored as 4000x3000 with Rotate90 reports
                    // 3000x4000.
                    if (IsRotated())
                        return new Resolution(fromFile.Height, fromFile.Width);
                    return fromFile;
                }
                return Resolution.CreateEmpty();
            }
            catch (System.Exception)
            {
                return Resolution.CreateEmpty();
            }
        }

        private Resolution FindFromFile()
        {
            var realPath = new RealPath(uri);
            // With InJustDecodeBounds set, DecodeFile reads only the header and fills OutWidth and
            // OutHeight without allocating pixels. Its returned bitmap is not kept.
            var options = new BitmapFactory.Options { InJustDecodeBounds = true };
            // RealPath maps the URI to a filesystem path, which is turned into an absolute path
            // for the decoder.
            BitmapFactory.DecodeFile(new File(realPath.GetUri().Path).AbsolutePath, options);
            var w = options.OutWidth;
            var h = options.OutHeight;

            return new Resolution(w, h);
        }

        private Resolution FindFromBitmap()
        {
            var bitmap = MediaStore.Images.Media.GetBitmap(App.GetInstance().ContentResolver, uri);
            if (bitmap is null)
                return null;
            var res = new Resolution(bitmap.Width, bitmap.Height);
            bitmap.Recycle();
            return res;
        }

        private Resolution FindFromExif ()
        {
            var realPath = new RealPath(uri);
            var exif = new ExifInterface(realPath.GetUri().Path);
            var w = exif.GetAttributeInt (ExifInterface.TagImageWidth, 0);
            var h = exif.GetAttributeInt (ExifInterface.TagImageLength, 0);

            if (w == 0 || h == 0)
                return null;
            return new Resolution(w, h);
        }

        /// <summary>
        /// Only the quarter-turn orientations (with or without a flip) swap axes; flips, half turns
        /// and unreadable EXIF keep the stored order.
        /// </summary>
        private bool IsRotated ()
        {
            try
            {
                var realPath = new RealPath(uri);
                var exif = new ExifInterface(realPath.GetUri().Path);
                // A missing orientation tag reads as Undefined, which counts as not rotated.
                var orientation = (Orientation) exif.GetAttributeInt (ExifInterface.TagOrientation, (int)Orientation.Undefined);
                switch (orientation)
                {
                    case Orientation.Normal:
                        return false;
                    case Orientation.Undefined:
                        return false;
                    case Orientation.FlipHorizontal:
                        return false;
                    case Orientation.FlipVertical:
                        return false;
                    case Orientation.Rotate180:
                        return false;
                    // Transverse and Transpose are quarter turns combined with a flip, so they swap
                    // too.
                    case Orientation.Rotate270:
                        return true;
                    case Orientation.Rotate90:
                        return true;
                    case Orientation.Transverse:
                        return true;
                    case Orientation.Transpose:
                        return true;
                    default:
                        return false;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
