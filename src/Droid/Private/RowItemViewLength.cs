/*
 * Derives media size thresholds from 70% of the screen width: High is that base, Mid is 0.7 of it,
 * Low divides it by 1.8, and the High and Mid heights multiply the matching width by 1.25.
 */
using Ghost.Droid.Util;

namespace Ghost.Droid.Private
{
    public static class RowItemViewLength
    {
        private static double BaseLength()
        {
            return ScreenResolution.GetInstance().Width() * 0.7;
        }

        public static double BaseRatio()
        {
            return 1.25; // 1.8 / 1.25 = 1.44
        }



        /// <summary>
        /// Example on a 1080-pixel screen: widths 756, 529 and 420, heights 945, 661 and 420.
        /// </summary>
        public static int HighWidth()
        {
            return (int)(BaseLength());
        }

        public static int MidWidth()
        {
            return (int)(BaseLength() * 0.7);
        }

        public static int LowWidth()
        {
            return (int)(BaseLength() / 1.8);
        }

        public static int HighHeight()
        {
            return (int)(BaseLength() * BaseRatio());
        }

        public static int MidHeight()
        {
            return (int)(BaseLength() * 0.7 * BaseRatio());
        }

        public static int LowHeight()
        {
            return (int)(BaseLength() / 1.8);
        }

    }
}
