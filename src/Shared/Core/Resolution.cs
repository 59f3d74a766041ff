/*
 * Holds an image width and height, both -1 when unknown, plus a power-of-two subsampling factor
 * that brings the image toward 512 pixels per side.
 */
using Android.Graphics;
using Android.Media;

namespace Ghost.Shared.Core
{
    public class Resolution
    {
        public int Height { get; set; } = -1;

        public int Width { get; set; } = -1;

        public int InSampelSize { get; set; } = 1; //If value is less than or equal to 1, the decoder will not subsample the image, returning the original

        public Resolution()
        {
        }

        /// <summary>
        /// Computes the sample size from the width and height just set.
        /// </summary>
        public Resolution(int width, int height)
        {
            this.Width = width;
            this.Height = height;
            this.InSampelSize = CalInSampleSize();
        }

        /// <summary>
        /// Valid only once both dimensions are set; the empty constructor leaves them at -1.
        /// </summary>
        public bool IsValid()
        {
            if (Width != -1 && Height != -1)
            {
                return true;
            }

            return false;
        }

        public static Resolution CreateEmpty()
        {
            return new Resolution();
        }

        /// <summary>
        /// Doubles the factor while both half-sides divided by it stay above 512. For 4000x3000 the
        /// halves 2000 and 1500 give 2, then 4, and 1500/4=375 stops the loop, so the result is 4.
        /// Images no larger than 512 on both sides keep 1.
        /// </summary>
        private int CalInSampleSize()
        {
            int reqWidth = 512;
            int reqHeight = 512;
            int inSampleSize = 1;

            if (Height > reqHeight || Width > reqWidth)
            {
                int halfHeight = Height / 2;
                int halfWidth = Width / 2;

                while ((halfHeight / inSampleSize) > reqHeight
                        && (halfWidth / inSampleSize) > reqWidth)
                {
                    inSampleSize *= 2;
                }
            }

            return inSampleSize;
        }
    }
}
