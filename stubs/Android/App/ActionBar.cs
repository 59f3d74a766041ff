// Stand-in for Android.App.ActionBar: the activity's title bar with its Home (up) button.
using Android.Graphics.Drawables;

namespace Android.App
{
    public partial class ActionBar : Java.Lang.Object
    {
        private readonly Activity activity;
        private string title;

        internal ActionBar(Activity activity)
        {
            this.activity = activity;
        }

        public string Title
        {
            get => title ?? activity.Title;
            set => title = value;
        }

        public bool IsShowing { get; private set; } = true;

        /// <summary>The Home button acts as up (the host's `up`).</summary>
        public bool HomeAsUp { get; private set; }

        public void Show() => IsShowing = true;

        public void Hide() => IsShowing = false;

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;

        public void SetDisplayShowHomeEnabled(bool showHome) { }

        public void SetHomeAsUpIndicator(int resId) { }

        public void SetBackgroundDrawable(Drawable drawable) { }
    }
}
