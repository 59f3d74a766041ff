// Stand-in for Android.Graphics.Color of Xamarin.Android: an ARGB colour value, convertible to the int that Android uses.
using System;
using System.Globalization;

namespace Android.Graphics
{
    public partial struct Color : IEquatable<Color>
    {
        private readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public Color(int r, int g, int b) : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            argb = (a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff);
        }

        /// <summary>
        /// This stub has A, G and B but no R property, unlike Xamarin's Color.
        /// </summary>
        public byte A => (byte)(argb >> 24);

        public byte G => (byte)(argb >> 8);

        public byte B => (byte)argb;

        public static Color Transparent => new Color(0);

        public static Color Black => new Color(0, 0, 0);

        public static Color White => new Color(255, 255, 255);

        public static Color LightBlue => new Color(173, 216, 230);

        /// <summary>Reads "#RRGGBB" or "#AARRGGBB"; anything else throws, as Android's parseColor does.</summary>
        public static Color ParseColor(string colorString)
        {
            // Colour names such as red or blue throw here, though Android's parseColor accepts
            // them.
            if (colorString == null || colorString.Length < 1 || colorString[0] != '#' || (colorString.Length != 7 && colorString.Length != 9))
            {
                throw new ArgumentException("Unknown color");
            }
            uint value = uint.Parse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (colorString.Length == 7)
            {
                value |= 0xff000000;
            }
            return new Color(unchecked((int)value));
        }

        public static implicit operator int(Color color) => color.argb;

        public static explicit operator Color(int argb) => new Color(argb);

        public static bool operator ==(Color a, Color b) => a.argb == b.argb;

        public static bool operator !=(Color a, Color b) => a.argb != b.argb;

        public bool Equals(Color other) => argb == other.argb;

        public override bool Equals(object obj) => obj is Color other && Equals(other);

        public override int GetHashCode() => argb;

        public override string ToString() => "#" + argb.ToString("X8", CultureInfo.InvariantCulture);
    }
}
