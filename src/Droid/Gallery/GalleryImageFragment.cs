/*
 * Shows one image row as a pager page and picks its view by what the row's URI holds. OnCreateView
 * asks UriProvider for the URI. With no URI it shows a centered placeholder. An animated GIF gets
 * a plain ImageView that Glide loads directly. Any other image gets a TouchImageView loaded at a
 * size derived from the screen. Each variant starts black and shares one tap handler, which shows
 * the host's action bar and hides it three seconds after the last tap; OnDestroyView releases the
 * single view reference.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Ghost.Droid.Util;
using Ghost.Shared.Core;
using System;

namespace Ghost.Droid.Gallery
{
    // Image用
    public class GalleryImageFragment : Android.Support.V4.App.Fragment
    {
        private readonly Row row;
        /// <summary>
        /// Holds whichever view OnCreateView built, so OnDestroyView can clear its drawable.
        /// </summary>
        private ImageView view;
        /// <summary>
        /// Pending hide of the action bar; replaced on each tap.
        /// </summary>
        private Handler handler;

        public GalleryImageFragment(Row row)
        {
            this.row = row;
        }

        private View CreateImageView(Android.Net.Uri uri)
        {
            view = new ImageView(Context) {
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
            };
            // Black fills the page until Glide delivers the image.
            view.SetImageDrawable(new ColorDrawable(Color.Black));
            view.Click += ClickEvent;
            // Glide loads into the view itself for animated images. It prefers 16-bit RGB565
            // decoding, half the memory of 32-bit ARGB, and bypasses Glide's memory cache for this
            // load.
            Com.Bumptech.Glide.Glide.With(Context).Load(uri)
                .Apply(Com.Bumptech.Glide.Request.RequestOptions.FormatOf(Com.Bumptech.Glide.Load.DecodeFormat.PreferRgb565))
                .Apply(Com.Bumptech.Glide.Request.RequestOptions.SkipMemoryCacheOf(true))
                .Into(view);
            return view;
        }

        private View CreateTouchImageView(Android.Net.Uri uri)
        {
            view = new TouchImageView(Context) {
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
            };
            view.SetImageDrawable(new ColorDrawable(Color.Black));
            view.Click += ClickEvent;
            // The decode size is the screen size divided by the sample size; e.g. a 1080x1920
            // screen gives 2 and so a 540x960 target.
            int width = ScreenResolution.GetInstance().Width();
            int height = ScreenResolution.GetInstance().Height();
            int inSampleSize = CalInSampleSize(width, height);
            // A target with explicit width and height makes Glide decode at that size instead of
            // the view's measured size; GlideTarget then hands the drawable to the view.
            Com.Bumptech.Glide.Glide.With(Context)
                .Load(uri)
                .Apply(Com.Bumptech.Glide.Request.RequestOptions.FormatOf(Com.Bumptech.Glide.Load.DecodeFormat.PreferRgb565))
                .Into(new GlideTarget(view, width / inSampleSize, height / inSampleSize));
            return view;
        }

        private View CreateNoFileView()
        {
            view = new ImageView(Context) {
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            };
            view.SetImageDrawable(new ColorDrawable(Color.Black));
            view.Click += ClickEvent;
            view.SetScaleType(ImageView.ScaleType.Center);
            view.SetImageResource(Resource.Drawable.no_image);
            return view;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Android.Net.Uri uri = new UriProvider(row).Provide();
            if (uri == null) {
                return CreateNoFileView();
            }
            // Animated GIFs avoid the TouchImageView path and its fixed-size target.
            if (new AnimatedGif(uri.Path).IsAnimated()) {
                return CreateImageView(uri);
            }
            return CreateTouchImageView(uri);
        }

        public override void OnDestroyView()
        {
            if (view != null) {
                // メモリリーク対策
                view.SetImageResource(0);
                view = null;
            }
            base.OnDestroyView();
        }

        /// <summary>
        /// Doubles from 1 while both halved dimensions divided by it stay above 512; e.g. 1080x1920
        /// halves to 540x960, both above 512, so the result is 2, as 540/2 is not above 512.
        /// </summary>
        private int CalInSampleSize(int width, int height)
        {
            // デバイスサイズに応じてサンプリングサイズを決める
            int reqWidth = 512;
            int reqHeight = 512;
            int inSampleSize = 1;
            // Screens no larger than 512 in either dimension keep 1. The loop also needs both
            // halved sides above 512, so a 1080x800 screen halves to 540x400 and returns 1 without
            // looping.
            if (height > reqHeight || width > reqWidth) {
                var halfHeight = height / 2;
                var halfWidth = width / 2;
                while ((halfHeight / inSampleSize) > reqHeight && (halfWidth / inSampleSize) > reqWidth) {
                    inSampleSize *= 2;
                }
            }
            return inSampleSize;
        }

        private void ClickEvent(object sender, EventArgs e)
        {
            // Taps can arrive after the fragment is detached, when Activity is null.
            if (Activity == null) {
                return;
            }
            if (Activity.ActionBar == null) {
                return;
            }
            Activity.ActionBar.Show();
            // Cancelling the earlier delayed hide keeps the bar up until three seconds after the
            // latest tap.
            if (handler != null) {
                handler.RemoveCallbacksAndMessages(null);
            }
            handler = new Android.OS.Handler();
            handler.PostDelayed(() => {
                handler = null;
                // The activity may be gone by the time the three-second delay ends.
                if (Activity == null) {
                    return;
                }
                if (Activity.ActionBar == null) {
                    return;
                }
                Activity.ActionBar.Hide();
            }, 3000);
        }

        // Imageビューのサイズ取得用のリスナー
        private class GlideTarget : Com.Bumptech.Glide.Request.Target.SimpleTarget
        {
            private readonly ImageView view;

            public GlideTarget(ImageView view, int width, int height) : base(width, height)
            {
                this.view = view;
            }

            protected GlideTarget(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public override void OnResourceReady(Java.Lang.Object resource, Com.Bumptech.Glide.Request.Transition.ITransition transition)
            {
                // An as-cast resource that is not a Drawable sets a null drawable.
                view.SetImageDrawable(resource as Drawable);
            }
        }
    }
}
