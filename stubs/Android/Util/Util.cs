// Stand-in for Android.Util.DisplayMetrics, TypedValue and ComplexUnitType: the device's screen is
// 1080 x 1920 pixels at density 3 (480 dpi).
namespace Android.Util
{
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

    public partial class DisplayMetrics : Java.Lang.Object
    {
        // A new DisplayMetrics holds the stand-in device's screen (on Android it is filled by the display).
        public int WidthPixels = 1080;
        public int HeightPixels = 1920;
        public float Density = 3f;
        public int DensityDpi = 480;
        public float ScaledDensity = 3f;
        public float Xdpi = 480f;
        public float Ydpi = 480f;

        public void SetTo(DisplayMetrics o)
        {
            WidthPixels = o.WidthPixels;
            HeightPixels = o.HeightPixels;
            Density = o.Density;
            DensityDpi = o.DensityDpi;
            ScaledDensity = o.ScaledDensity;
            Xdpi = o.Xdpi;
            Ydpi = o.Ydpi;
        }
    }

    public partial class TypedValue : Java.Lang.Object
    {
        /// <summary>For a dimension: the complex value (mantissa &lt;&lt; 8 | radix &lt;&lt; 4 | unit), e.g. (56 &lt;&lt; 8) | 1 for 56dp.</summary>
        public int Data;

        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Dip: return value * metrics.Density;
                case ComplexUnitType.Sp: return value * metrics.ScaledDensity;
                case ComplexUnitType.Pt: return value * metrics.Xdpi / 72;
                case ComplexUnitType.In: return value * metrics.Xdpi;
                case ComplexUnitType.Mm: return value * metrics.Xdpi / 25.4f;
                default: return value;
            }
        }

        public static int ComplexToDimensionPixelSize(int data, DisplayMetrics metrics)
        {
            float[] radix = { 1f / (1 << 8), 1f / (1 << 15), 1f / (1 << 23), 1f / (1L << 31) };
            float value = ApplyDimension((ComplexUnitType)(data & 0xf), (data & unchecked((int)0xffffff00)) * radix[(data >> 4) & 3], metrics);
            int res = (int)(value + 0.5f);
            return res != 0 || value == 0 ? res : 1;
        }
    }
}
