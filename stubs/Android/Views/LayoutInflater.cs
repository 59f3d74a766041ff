// Stand-in for Android.Views.LayoutInflater: handed to Fragment.OnCreateView; the app builds its views in code.
using Android.Content;

namespace Android.Views
{
    public partial class LayoutInflater : Java.Lang.Object
    {
        protected LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);
    }
}
