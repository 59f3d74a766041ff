// Stand-in for Android.Graphics.Matrix: a 3x3 transform, held as a SkiaSharp SKMatrix.
using SkiaSharp;

namespace Android.Graphics
{
    public partial class Matrix : Java.Lang.Object
    {
        internal SKMatrix Native = SKMatrix.Identity;

        public bool IsIdentity => Native.IsIdentity;

        public void Reset() => Native = SKMatrix.Identity;

        public void SetScale(float sx, float sy) => Native = SKMatrix.CreateScale(sx, sy);

        public void SetRotate(float degrees) => Native = SKMatrix.CreateRotationDegrees(degrees);

        public void SetRotate(float degrees, float px, float py) => Native = SKMatrix.CreateRotationDegrees(degrees, px, py);

        public bool PostScale(float sx, float sy)
        {
            Native = Native.PostConcat(SKMatrix.CreateScale(sx, sy));
            return true;
        }

        /// <summary>The matrix that turns a picture upright for its EXIF orientation (1 to 8), as camera apps do.</summary>
        internal static Matrix ForExifOrientation(int orientation)
        {
            var matrix = new Matrix();
            switch (orientation)
            {
                case 2: matrix.SetScale(-1, 1); break;
                case 3: matrix.SetRotate(180); break;
                case 4: matrix.SetScale(1, -1); break;
                case 5: matrix.SetRotate(90); matrix.PostScale(-1, 1); break;
                case 6: matrix.SetRotate(90); break;
                case 7: matrix.SetRotate(-90); matrix.PostScale(-1, 1); break;
                case 8: matrix.SetRotate(-90); break;
            }
            return matrix;
        }
    }
}
