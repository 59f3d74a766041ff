// Stand-in for Android.Graphics.BitmapFactory: decodes JPEG, PNG, GIF, WebP and BMP through SkiaSharp, with
// bounds-only decoding and a power-of-two sample size; EXIF orientation is not applied, as on Android.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public partial class BitmapFactory : Java.Lang.Object
    {
        public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

        /// <summary>Null when the file is missing or is no picture (OutWidth and OutHeight are then -1).</summary>
        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            // Only I/O failures are caught here, so a path that fails for another reason (such as
            // denied access or an empty path) throws, unlike Android, which logs and returns null.
            try
            {
                using (var stream = File.OpenRead(pathName))
                {
                    return DecodeStream(stream, opts);
                }
            }
            catch (IOException)
            {
                if (opts != null)
                {
                    opts.OutWidth = -1;
                    opts.OutHeight = -1;
                }
                return null;
            }
        }

        public static Bitmap DecodeStream(Stream stream) => DecodeStream(stream, null);

        public static Bitmap DecodeStream(Stream stream, Options opts)
        {
            opts = opts ?? new Options();
            opts.OutWidth = -1;
            opts.OutHeight = -1;
            opts.OutMimeType = null;
            using (var codec = SKCodec.Create(stream))
            {
                if (codec == null)
                {
                    return null;
                }
                // Android rounds the sample size down to a power of two.
                int sample = 1;
                while (sample * 2 <= opts.InSampleSize)
                {
                    sample *= 2;
                }
                int width = Math.Max(1, codec.Info.Width / sample);
                int height = Math.Max(1, codec.Info.Height / sample);
                opts.OutWidth = width;
                opts.OutHeight = height;
                opts.OutMimeType = "image/" + codec.EncodedFormat.ToString().ToLowerInvariant();
                if (opts.InJustDecodeBounds)
                {
                    return null;
                }
                SKBitmap pixels = SKBitmap.Decode(codec);
                if (pixels == null)
                {
                    return null;
                }
                if (sample > 1)
                {
                    SKBitmap sampled = pixels.Resize(new SKImageInfo(width, height), new SKSamplingOptions(SKFilterMode.Linear));
                    pixels.Dispose();
                    pixels = sampled;
                }
                return new Bitmap(pixels);
            }
        }

        public partial class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }

            public int InSampleSize { get; set; }

            public int OutWidth { get; set; }

            public int OutHeight { get; set; }

            public string OutMimeType { get; set; }
        }
    }
}
