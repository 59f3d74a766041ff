// Stand-in for Android.Widget.ImageView and ImageButton: keep the picture they were given (a resource id,
// a drawable or a bitmap) so the screen can name it.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Widget
{
    public partial class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        /// <summary>The drawable resource id set by SetImageResource, else 0.</summary>
        public int ImageResource { get; private set; }

        public Drawable Drawable { get; private set; }

        public Bitmap ImageBitmap { get; private set; }

        public void SetImageResource(int resId)
        {
            ImageResource = resId;
            Drawable = null;
            ImageBitmap = null;
        }

        public void SetImageDrawable(Drawable drawable)
        {
            Drawable = drawable;
            ImageResource = 0;
            ImageBitmap = null;
        }

        public void SetImageBitmap(Bitmap bm)
        {
            ImageBitmap = bm;
            ImageResource = 0;
            Drawable = null;
        }

        private ScaleType scaleType = ScaleType.FitCenter;

        public void SetScaleType(ScaleType scaleType) => this.scaleType = scaleType;

        public enum ScaleType { Matrix, FitXy, FitStart, FitCenter, FitEnd, Center, CenterCrop, CenterInside }
    }

    public partial class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
            Focusable = true;
        }
    }
}
