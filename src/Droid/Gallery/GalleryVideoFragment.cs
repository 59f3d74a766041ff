/*
 * Shows one video row as a pager page. It is either a VideoPlayerView inside a centering
 * RelativeLayout, or a placeholder image when UriProvider finds no file. A tap reveals the
 * player's controller and shows the host's action bar, each with its own three-second hide timer.
 * Playback stops whenever the pager marks the page as not visible to the user.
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
    // Video用
    public class GalleryVideoFragment : Android.Support.V4.App.Fragment
    {
        private readonly Row row;
        /// <summary>
        /// Null when no URI was found; the visibility setter and ShowController both check for
        /// that.
        /// </summary>
        private VideoPlayerView playerView;
        private Handler handler;

        public GalleryVideoFragment(Row row)
        {
            this.row = row;
        }

        private VideoPlayerView CreateVideoView(Android.Net.Uri uri)
        {
            playerView = new VideoPlayerView(Context, uri) {
                LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
            };
            playerView.Click += ClickEvent;
            return playerView;
        }

        public override bool UserVisibleHint
        {
            get {
                return base.UserVisibleHint;
            }
            set {
                // 表示されていないときは再生を止める
                base.UserVisibleHint = value;
                // FragmentStatePagerAdapter clears this hint on pages swiped away from, so leaving
                // a page stops its video and brings back the still image.
                if (UserVisibleHint == false && playerView != null) {
                    playerView.Stop();
                }
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Android.Net.Uri uri = new UriProvider(row).Provide();
            if (uri == null) {
                return CreateNoFileView();
            }
            var view = new RelativeLayout(Context) {
                LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
            };
            view.SetGravity(GravityFlags.Center);
            view.AddView(CreateVideoView(uri));
            return view;
        }

        private View CreateNoFileView()
        {
            var view = new ImageView(Context) {
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            };
            view.SetImageDrawable(new ColorDrawable(Color.Black));
            // The placeholder still toggles the action bar on tap; ShowController does nothing
            // there because no player exists.
            view.Click += ClickEvent;
            view.SetScaleType(ImageView.ScaleType.Center);
            view.SetImageResource(Resource.Drawable.no_image);
            return view;
        }

        private void ShowActionBar()
        {
            if (Activity == null) {
                return;
            }
            if (Activity.ActionBar == null) {
                return;
            }
            Activity.ActionBar.Show();
            // Only the latest tap's hide stays pending, so the bar hides three seconds after the
            // last tap.
            if (handler != null) {
                handler.RemoveCallbacksAndMessages(null);
            }
            handler = new Android.OS.Handler();
            handler.PostDelayed(() => {
                handler = null;
                // The fragment may be detached within the delay, so Activity is checked again.
                if (Activity == null) {
                    return;
                }
                if (Activity.ActionBar == null) {
                    return;
                }
                Activity.ActionBar.Hide();
            }, 3000);
        }

        private void ShowController()
        {
            if (playerView == null) {
                return;
            }
            playerView.ShowController();
        }

        private void ClickEvent(object sender, EventArgs e)
        {
            // Controller and action bar run separate 3000 ms timers, started together.
            ShowController();
            ShowActionBar();
        }
    }
}
