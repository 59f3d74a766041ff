/*
 * Reads an image file, decodes it downsampled by a factor from ImageResolution, and turns or
 * mirrors it by its EXIF orientation. It then writes the result to the destination as a JPEG at
 * quality 20. Compress runs the chain FindFromFile, OrientMatrix with GetOrientation, then
 * SaveBitmap. It returns false when the resolution check fails or when any step throws, and the
 * exception is logged.
 */
using System;
using System.IO;

using Android.Net;
using Android.Graphics;
using Android.Media;

using Ghost.Droid.Util;
using Ghost.Shared.Core;

using Uri = Android.Net.Uri;

namespace Ghost.Droid.Core
{
    public class ImageCompressor
    {
        private readonly Uri srcUri;

        private readonly Uri dstUri;

        public ImageCompressor(string srcPath, string dstPath)
        {
            // Plain paths are turned into file URIs so that ImageResolution and RealPath get a
            // Uri; FromFile encodes characters such as '#' and '%' that parsing would misread.
            this.srcUri = Uri.FromFile(new Java.IO.File(srcPath));
            this.dstUri = Uri.FromFile(new Java.IO.File(dstPath));
        }

        /// <summary>
        /// Returns true only after the destination file has been written; the bitmap is recycled
        /// after saving, so it cannot be used again.
        /// </summary>
        public bool Compress()
        {
            try
            {
                Bitmap bitmap = FindFromFile();

                if(bitmap == null)
                {
                    return false;
                }

                SaveBitmap(bitmap);

                bitmap.Recycle();

                return true;
            }
            catch(Exception e)
            {
                Shared.Util.Logger.Error("ImageCompressor", e.ToString());
                return false;
            }
        }

        public void SaveBitmap(Bitmap bitmap)
        {
            // FileMode.Create replaces any existing file. The stream is closed even if Compress
            // throws.
            using var stream = new FileStream(dstUri.Path, FileMode.Create);
            // Quality 20 on the 0–100 JPEG scale gives a small file with visible loss; the
            // compression format is JPEG whatever the source was.
            bitmap.Compress(Bitmap.CompressFormat.Jpeg, 20, stream);
            stream.Close();
        }

        /// <summary>
        /// Builds the transform for an EXIF orientation value; CreateBitmap fits the output to the
        /// mapped bounds, so with Rotate90 a 1000×750 bitmap comes out 750×1000.
        /// </summary>
        private Matrix OrientMatrix(int width, int height)
        {
            Matrix matrix = new Matrix();
            Orientation orientation = GetOrientation();

            int centerX = width / 2;
            int centerY = height / 2;

            // Normal and Undefined, which is also GetOrientation's fallback, keep the identity
            // matrix, so the image is copied unchanged.
            if(orientation == Orientation.Normal || orientation == Orientation.Undefined)
            {
                return matrix;
            }

            // The four mirrored orientations use a horizontal scale of -1, alone or combined with
            // a rotation.
            if (orientation == Orientation.FlipHorizontal)
            {
                matrix.SetScale(-1, 1);
            }
            else if(orientation == Orientation.FlipVertical)
            {
                matrix.SetRotate(180);
                matrix.PostScale(-1, 1);
            }
            else if(orientation == Orientation.Rotate180)
            {
                matrix.SetRotate(180, centerX, centerY);
            }
            else if(orientation == Orientation.Rotate270)
            {
                matrix.SetRotate(270, centerX, centerY);
            }
            else if(orientation == Orientation.Rotate90)
            {
                matrix.SetRotate(90, centerX, centerY);
            }
            else if(orientation == Orientation.Transverse)
            {
                matrix.SetRotate(-90);
                matrix.PostScale(-1, 1);
            }
            else if(orientation == Orientation.Transpose)
            {
                matrix.SetRotate(90);
                matrix.PostScale(-1, 1);
            }

            return matrix;
        }

        /// <summary>
        /// Returns the decoded, correctly oriented bitmap, or null when ImageResolution reports an
        /// invalid resolution.
        /// </summary>
        private Bitmap FindFromFile()
        {

            ImageResolution imageResolution = new ImageResolution(srcUri);
            Resolution resolution = imageResolution.Get();

            if(resolution.IsValid() == false)
            {
                return null;
            }

            RealPath realPath = new RealPath(srcUri);

            // InSampleSize reduces each side by that factor while decoding; the decoder rounds it
            // down to a power of two, so 4 turns 4000×3000 into 1000×750.
            BitmapFactory.Options options = new BitmapFactory.Options
            {
                InSampleSize = resolution.InSampelSize
            };

            Bitmap bitmap = BitmapFactory.DecodeFile(new Java.IO.File(realPath.GetUri().Path).AbsolutePath, options);


            // After decoding with a sample size, OutWidth and OutHeight hold the decoded size, not
            // the source size, which is what CreateBitmap needs.
            int width = options.OutWidth;
            int height = options.OutHeight;

            Matrix matrix = OrientMatrix(width, height);

            // Crops to the full decoded size and applies the orientation matrix without filtering.
            // A new bitmap leaves the decoded one unused, so its pixels are freed at once.
            Bitmap oriented = Bitmap.CreateBitmap(bitmap, 0, 0, width, height, matrix, false);
            if (oriented != bitmap)
            {
                bitmap.Recycle();
            }
            return oriented;
        }

        /// <summary>
        /// Reads the EXIF orientation tag; a missing tag gives Undefined, and any read error gives
        /// Normal; both result in no rotation.
        /// </summary>
        private Orientation GetOrientation()
        {
            try
            {
                RealPath realPath = new RealPath(srcUri);
                ExifInterface exifInterface = new ExifInterface(realPath.GetUri().Path);
                // The stored integer is cast straight to Orientation, so the switch in
                // OrientMatrix sees the EXIF number as an enum value.
                return (Orientation)exifInterface.GetAttributeInt(ExifInterface.TagOrientation, (int)Orientation.Undefined);
            }
            catch (Exception e)
            {
                return Orientation.Normal;
            }
        }
    }
}
