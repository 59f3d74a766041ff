/*
 * Lets a pinch scale the image view itself. One running zoom level is kept across gestures and
 * clamped to the range 1x to 4x.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Ghost.Droid.Gallery
{
    /// <summary>
    /// Gallery picture that pinching zooms between 1x and 4x.
    /// </summary>
    public class TouchImageView : ImageView
    {
        private readonly ScaleGestureDetector scaleDetector;
        private float scale = 1f;

        public TouchImageView(Context context) : base(context)
        {
            SetScaleType(ImageView.ScaleType.FitCenter);
            scaleDetector = new ScaleGestureDetector(context, new ScaleListener(this));
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Every event goes to the detector first and is still passed to ImageView, so the
            // view's normal touch handling keeps working.
            scaleDetector.OnTouchEvent(e);
            return base.OnTouchEvent(e);
        }

        private void Zoom(float factor)
        {
            // The factor multiplies the running scale and is then clamped. At 3.5, a factor of 1.2
            // gives 4.2, which is stored as 4; at 1, a factor of 0.8 gives 0.8, which is stored as
            // 1.
            scale = Math.Max(1f, Math.Min(scale * factor, 4f));
            ScaleX = scale;
            ScaleY = scale;
        }

        private class ScaleListener : ScaleGestureDetector.SimpleOnScaleGestureListener
        {
            private readonly TouchImageView view;

            public ScaleListener(TouchImageView view)
            {
                this.view = view;
            }

            public override bool OnScale(ScaleGestureDetector detector)
            {
                view.Zoom(detector.ScaleFactor);
                // Returning true tells the detector the factor was used, so the next ScaleFactor
                // is measured from this event.
                return true;
            }
        }
    }
}
