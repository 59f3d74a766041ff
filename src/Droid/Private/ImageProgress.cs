/*
 * Shows a progress percentage as one of eight background drawables, picked by bands about 12.5
 * points wide.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Ghost.Droid.Private
{
    public class ImageProgress : ImageView
    {
        /// <summary>
        /// Last value assigned; only the setter changes it.
        /// </summary>
        private int progress;

        public ImageProgress(Android.Content.Context context) : base(context)
        {
            // Starts on ic_image_progress_0, the same drawable the setter picks for 87 and above.
            SetBackgroundResource(Resource.Drawable.ic_image_progress_0);
        }

        public int Progress
        {
            get => progress;
            // Bands are tested from low to high and the first match wins, so lower progress picks
            // higher-numbered drawables. Example: 30 fails < 12 and < 25 and passes < 37, giving
            // ic_image_progress_5. Values below 0 land on _7, and values above 100 land on _0.
            set
            {
                progress = value;

                if (progress < 12)
                {
                    SetBackgroundResource(Resource.Drawable.ic_image_progress_7);
                    return;
                }

                if (progress < 25)
                {
                    SetBackgroundResource(Resource.Drawable.ic_image_progress_6);
                    return;
                }

                if (progress < 37)
                {
                    SetBackgroundResource(Resource.Drawable.ic_image_progress_5);
                    return;
                }

                if (progress < 50)
                {
                    SetBackgroundResource(Resource.Drawable.ic_image_progress_4);
                    return;
                }

                if (progress < 62)
                {
                    SetBackgroundResource(Resource.Drawable.ic_image_progress_3);
                    return;
                }

                if (progress < 75)
                {
                    SetBackgroundResource(Resource.Drawable.ic_image_progress_2);
                    return;
                }

                if (progress < 87)
                {
                    SetBackgroundResource(Resource.Drawable.ic_image_progress_1);
                    return;
                }

                SetBackgroundResource(Resource.Drawable.ic_image_progress_0);
            }
        }
    }
}
