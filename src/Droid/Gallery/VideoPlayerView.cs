/*
 * Plays one video in a FrameLayout that stacks four children, later ones on top: the VideoView, a
 * still image loaded by Glide from the same URI, a play icon on a dimmed backdrop, and a
 * controller bar pinned to the bottom. Start, Pause and Stop switch which layers show; Stop also
 * reloads the still and ends progress polling. Once the media is prepared, an AsyncTask samples
 * duration, position and play state every 100 ms, then feeds the controller and toggles the play
 * icon on the UI thread. ShowController reveals the controller and slides it away three seconds
 * later.
 */
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Ghost.Droid.Util;
using Java.Lang;
using System;

namespace Ghost.Droid.Gallery
{
    // ビデオ再生用ViewGroup
    public class VideoPlayerView : FrameLayout
    {
        private VideoView videoView;
        private ImageView iconView;
        private ImageView thumbView;
        private VideoControllerView controllerView;
        /// <summary>
        /// Current polling task; null before the first preparation and after Stop or detach cancel
        /// it.
        /// </summary>
        private UpdateProgressTask progressTaks;
        /// <summary>
        /// Pending slide-away of the controller; replaced each time the controller is shown.
        /// </summary>
        private Handler handler;
        private readonly Android.Net.Uri uri;

        public VideoPlayerView(Context context, Android.Net.Uri uri) : base(context)
        {
            this.uri = uri;
            InitView();
        }

        private void InitView()
        {
            // Order matters: FrameLayout draws later children on top, so the controller covers the
            // icon, the icon covers the still, and the still covers the video.
            AddView(CreateVideoView());
            AddView(CreateThumbView());
            AddView(CreateIconView());
            AddView(CreateControllerView());
        }

        private VideoControllerView CreateControllerView()
        {
            controllerView = new VideoControllerView(Context, this);
            var param = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) {
                Gravity = GravityFlags.Bottom
            };
            controllerView.LayoutParameters = param;
            // Hidden until ShowController is called.
            controllerView.Visibility = ViewStates.Gone;
            return controllerView;
        }

        private VideoView CreateVideoView()
        {
            videoView = new VideoView(Context);
            var param = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) {
                Gravity = GravityFlags.Center
            };
            videoView.LayoutParameters = param;
            videoView.SetVideoURI(uri);
            // The video stays Gone until Start, so at first only the still and the icon show.
            videoView.Visibility = ViewStates.Gone;
            // Progress polling starts only once the media is prepared, when duration and position
            // are valid. A task left from an earlier preparation is cancelled first, and each task
            // runs on the thread pool, since its endless loop would hold the serial executor.
            videoView.SetOnPreparedListener(new PrepareListener(() => {
                if (progressTaks != null) {
                    progressTaks.Cancel(true);
                }
                progressTaks = new UpdateProgressTask(this, controllerView, uri);
                progressTaks.ExecuteOnExecutor(AsyncTask.ThreadPoolExecutor);
            }));
            return videoView;
        }

        private ImageView CreateIconView()
        {
            iconView = new ImageView(Context);
            iconView.SetImageResource(Resource.Drawable.video_play_icon);
            // Alpha 128 out of 255 gives a half-transparent black behind the icon.
            iconView.SetBackgroundColor(new Color(0, 0, 0, 128));
            iconView.SetScaleType(ImageView.ScaleType.Center);
            iconView.LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            return iconView;
        }

        private ImageView CreateThumbView()
        {
            thumbView = new ImageView(Context);
            thumbView.LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            // The still is decoded by Glide from the video URI itself, as RGB565, without Glide's
            // memory cache.
            Com.Bumptech.Glide.Glide.With(Context).Load(uri)
                .Apply(Com.Bumptech.Glide.Request.RequestOptions.FormatOf(Com.Bumptech.Glide.Load.DecodeFormat.PreferRgb565))
                .Apply(Com.Bumptech.Glide.Request.RequestOptions.SkipMemoryCacheOf(true))
                .Into(thumbView);
            return thumbView;
        }

        public void ShowController()
        {
            if (controllerView == null) {
                return;
            }
            // A hide animation still running loses its end listener, so it cannot set the
            // controller Gone right after it is shown.
            controllerView.Animation?.SetAnimationListener(null);
            controllerView.Visibility = ViewStates.Visible;
            if (handler != null) {
                handler.RemoveCallbacksAndMessages(null);
            }
            // Each call restarts the timer, so the controller stays up until three seconds after
            // the last call.
            handler = new Android.OS.Handler();
            handler.PostDelayed(() => {
                handler = null;
                HideSmoothController();
            }, 3000);
        }

        public void HideSmoothController()
        {
            if (controllerView == null) {
                return;
            }
            // Slides the bar down by its own height over 500 ms. The animation moves only its
            // drawing, so AnimationListener sets it Gone at the end; without that, it would
            // reappear in place.
            TranslateAnimation animation = new TranslateAnimation(0f, 0f, 0f, controllerView.Height);
            animation.Duration = 500;
            animation.SetAnimationListener(new AnimationListener(controllerView));
            controllerView.StartAnimation(animation);
        }

        private void HideController()
        {
            if (controllerView == null) {
                return;
            }
            // Immediate hide with no animation, used by Stop.
            controllerView.Visibility = ViewStates.Gone;
        }

        public void Start()
        {
            // Still and icon are hidden before the video is shown, so they do not cover the first
            // frames.
            if (thumbView != null) {
                thumbView.Visibility = ViewStates.Gone;
            }
            if (iconView != null) {
                iconView.Visibility = ViewStates.Gone;
            }
            if (videoView != null) {
                videoView.Visibility = ViewStates.Visible;
                videoView.Start();
            }
        }

        public void ShowIconView()
        {
            if (iconView != null) {
                iconView.Visibility = ViewStates.Visible;
            }
        }

        public void HideIconView()
        {
            if (iconView != null) {
                iconView.Visibility = ViewStates.Gone;
            }
        }

        public void Pause()
        {
            // Pause leaves the current frame visible with the play icon over it, while Stop
            // returns to the still.
            if (thumbView != null) {
                thumbView.Visibility = ViewStates.Gone;
            }
            if (iconView != null) {
                iconView.Visibility = ViewStates.Visible;
            }
            if (videoView != null) {
                videoView.Visibility = ViewStates.Visible;
                videoView.Pause();
            }
        }

        public void Stop()
        {
            if (videoView != null) {
                // StopPlayback releases the media player; a new polling task is created only when
                // the prepared listener fires again.
                videoView.StopPlayback();
                videoView.Visibility = ViewStates.Gone;
            }
            if (iconView != null) {
                iconView.Visibility = ViewStates.Visible;
            }
            if (thumbView != null) {
                thumbView.Visibility = ViewStates.Visible;
                // Reloaded on every Stop with the same options as in CreateThumbView.
                Com.Bumptech.Glide.Glide.With(Context).Load(uri)
                    .Apply(Com.Bumptech.Glide.Request.RequestOptions.FormatOf(Com.Bumptech.Glide.Load.DecodeFormat.PreferRgb565))
                    .Apply(Com.Bumptech.Glide.Request.RequestOptions.SkipMemoryCacheOf(true))
                    .Into(thumbView);
            }
            if (progressTaks != null) {
                progressTaks.Cancel(true);
                progressTaks = null;
            }
            HideController();
        }

        protected override void OnDetachedFromWindow()
        {
            // Detaching from the window, as when the page's view is destroyed, ends the polling
            // loop.
            if (progressTaks != null) {
                progressTaks.Cancel(true);
                progressTaks = null;
            }
            base.OnDetachedFromWindow();
        }

        public bool IsPlaying()
        {
            if (videoView == null) {
                return false;
            }
            return videoView.IsPlaying;
        }

        public int Duration()
        {
            // -1 means no video view; the progress handler updates the controller only when the
            // duration is above zero.
            if (videoView == null) {
                return -1;
            }
            return videoView.Duration;
        }

        public int CurrentPosition()
        {
            if (videoView == null) {
                return -1;
            }
            return videoView.CurrentPosition;
        }

        public void SeekTo(int msec)
        {
            if (videoView == null) {
                return;
            }
            videoView.SeekTo(msec);
        }

        public bool CanSeekBackward()
        {
            if (videoView == null) {
                return false;
            }
            return videoView.CanSeekBackward();
        }

        public bool CanSeekForward()
        {
            if (videoView == null) {
                return false;
            }
            return videoView.CanSeekForward();
        }

        // コントローラのアニメーション終了リスナー
        private class AnimationListener : Java.Lang.Object, Animation.IAnimationListener
        {
            private readonly VideoControllerView view;

            public AnimationListener(VideoControllerView view)
            {
                this.view = view;
            }

            public void OnAnimationEnd(Animation animation)
            {
                view.Visibility = ViewStates.Gone;
            }

            public void OnAnimationRepeat(Animation animation)
            {
            }

            public void OnAnimationStart(Animation animation)
            {
            }
        }

        // 経過時間を更新するタスク
        public class UpdateProgressTask : AsyncTask
        {
            private readonly VideoPlayerView playerView;
            private readonly VideoControllerView controllerView;
            private readonly Android.Net.Uri uri;

            public UpdateProgressTask(VideoPlayerView playerView, VideoControllerView controllerView, Android.Net.Uri uri)
            {
                this.uri = uri;
                this.playerView = playerView;
                this.controllerView = controllerView;
            }

            protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params)
            {
                // Loops until cancelled: Cancel(true) interrupts the worker thread, Thread.Sleep
                // then throws InterruptedException, a Java.Lang.Exception, and the catch returns
                // null. Any other Java exception from the player calls also ends the loop.
                try {
                    while (true) {
                        if (playerView == null) {
                            // 途中で停止された場合
                            break;
                        }
                        int duration = playerView.Duration();
                        int position = playerView.CurrentPosition();
                        // Three values are published in a fixed order: position, duration, play
                        // state.
                        PublishProgress(position, duration, playerView.IsPlaying());
                        // 100 ms between samples gives about ten controller updates per second.
                        Thread.Sleep(100);
                    }
                } catch (Java.Lang.Exception) {
                    return null;
                }
                return null;
            }

            protected override void OnProgressUpdate(params Java.Lang.Object[] values)
            {
                base.OnProgressUpdate(values);
                if (controllerView == null) {
                    return;
                }
                // Values arrive boxed in the order DoInBackground published them.
                if (values.Length == 3) {
                    int position = (int)values[0];
                    int duration = (int)values[1];
                    bool isPlaying = (bool)values[2];
                    // While the player reports no usable duration, e.g. -1 or 0, the controller is
                    // left unchanged.
                    if (duration > 0) {
                        controllerView.Update(position, duration, isPlaying);
                    }
                    if (playerView != null) {
                        // The icon follows the actual play state on every sample, so it returns
                        // when playback pauses or ends.
                        if (isPlaying) {
                            playerView.HideIconView();
                        } else {
                            playerView.ShowIconView();
                        }
                    }
                }
            }
        }

        // 準備完了リスナー
        private class PrepareListener : Java.Lang.Object, MediaPlayer.IOnPreparedListener
        {
            private readonly Action prepareEvent;

            public PrepareListener(Action prepareEvent)
            {
                this.prepareEvent = prepareEvent;
            }

            public void OnPrepared(MediaPlayer mp)
            {
                // Adapts MediaPlayer's prepared callback to the action given by VideoPlayerView; a
                // null action is ignored.
                prepareEvent?.Invoke();
            }
        }
    }
}
