// Stand-in for Android.Views.ContextThemeWrapper: a context with a theme of its own (the base of Activity).
using Android.Content;

namespace Android.Views
{
    public partial class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper() : base(null) { }

        public ContextThemeWrapper(Context @base, int themeResId) : base(@base)
        {
            ThemeResId = themeResId;
        }

        public int ThemeResId { get; }
    }
}
