// Stand-in for Android.Graphics.Bitmap: pixels held in a SkiaSharp SKBitmap; transform and encode through SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public partial class Bitmap : Java.Lang.Object
    {
        internal SKBitmap Native;

        internal Bitmap(SKBitmap native)
        {
            Native = native;
            Width = native.Width;
            Height = native.Height;
        }

        public int Width { get; }

        public int Height { get; }

        /// <summary>
        /// This stub always counts four bytes a pixel, where Android's count depends on the
        /// bitmap's config.
        /// </summary>
        public int ByteCount => Width * Height * 4;

        public void Recycle()
        {
            Native?.Dispose();
            Native = null;
        }

        private SKBitmap Pixels => Native ?? throw new InvalidOperationException("Can't use a recycled bitmap");

        /// <summary>Writes the picture as JPEG, PNG or WebP; quality 0 to 100 counts for the lossy formats.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // Quality outside 0 to 100 is not checked here, where Android throws
            // IllegalArgumentException.
            return Pixels.Encode(stream, format.Native, quality);
        }

        /// <summary>The part (x, y, width, height) of the source drawn through the matrix; the result is as large as
        /// the transformed part, placed at its top left corner, as Android does.</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            SKBitmap pixels = source.Pixels;
            if (x < 0 || y < 0 || width <= 0 || height <= 0 || x + width > source.Width || y + height > source.Height)
            {
                throw new ArgumentException("The area must lie inside the bitmap");
            }
            // This stub returns the source unchanged even when it is mutable, where Android does
            // so only for an immutable source.
            if (x == 0 && y == 0 && width == source.Width && height == source.Height && (m == null || m.IsIdentity))
            {
                return source;
            }
            SKMatrix matrix = m == null ? SKMatrix.Identity : m.Native;
            SKRect bounds = matrix.MapRect(SKRect.Create(width, height));
            var result = new SKBitmap(Math.Max(1, (int)Math.Round(bounds.Width)), Math.Max(1, (int)Math.Round(bounds.Height)));
            using (var canvas = new SKCanvas(result))
            using (var image = SKImage.FromBitmap(pixels))
            {
                canvas.Clear(SKColors.Transparent);
                canvas.Translate(-bounds.Left, -bounds.Top);
                canvas.Concat(in matrix);
                var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear) : SKSamplingOptions.Default;
                canvas.DrawImage(image, SKRect.Create(x, y, width, height), SKRect.Create(width, height), sampling, null);
            }
            return new Bitmap(result);
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            if (dstWidth == src.Width && dstHeight == src.Height)
            {
                return src;
            }
            var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear) : SKSamplingOptions.Default;
            return new Bitmap(src.Pixels.Resize(new SKImageInfo(dstWidth, dstHeight), sampling));
        }

        public sealed partial class CompressFormat : Java.Lang.Object
        {
            internal readonly SKEncodedImageFormat Native;

            private CompressFormat(SKEncodedImageFormat native)
            {
                Native = native;
            }

            public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);

            public static readonly CompressFormat Png = new CompressFormat(SKEncodedImageFormat.Png);

            public static readonly CompressFormat Webp = new CompressFormat(SKEncodedImageFormat.Webp);
        }

        public sealed partial class Config : Java.Lang.Object
        {
            private Config()
            {
            }

        }
    }
}
