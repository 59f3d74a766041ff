// Stand-in for Android.Text.Style.ForegroundColorSpan: a colour span (kept, not drawn).
using Android.Graphics;

namespace Android.Text.Style
{
    public partial class ForegroundColorSpan : Java.Lang.Object
    {
        public ForegroundColorSpan(Color color)
        {
            ForegroundColor = color;
        }

        public Color ForegroundColor { get; }
    }
}
