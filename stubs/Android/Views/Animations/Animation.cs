// Stand-in for Android.Views.Animations.Animation and TranslateAnimation: nothing moves; the listener hears
// the start at once and the end after Duration, on the main thread.
using System;

namespace Android.Views.Animations
{
    public partial class Animation : Java.Lang.Object
    {
        private IAnimationListener listener;

        public long Duration { get; set; }

        public void SetAnimationListener(IAnimationListener listener) => this.listener = listener;

        internal void Run(Action ended)
        {
            var handler = new Android.OS.Handler();
            handler.Post(() => listener?.OnAnimationStart(this));
            handler.PostDelayed(() =>
            {
                ended();
                listener?.OnAnimationEnd(this);
            }, Duration);
        }

        public interface IAnimationListener
        {
            void OnAnimationEnd(Animation animation);

            void OnAnimationRepeat(Animation animation);

            void OnAnimationStart(Animation animation);
        }
    }

    public partial class TranslateAnimation : Animation
    {
        public TranslateAnimation(float fromXDelta, float toXDelta, float fromYDelta, float toYDelta) { }
    }
}
