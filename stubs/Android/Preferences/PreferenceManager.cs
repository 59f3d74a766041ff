// Stand-in for Android.Preferences.PreferenceManager: the app's default preferences file,
// named <package>_preferences as on Android.
using Android.Content;

namespace Android.Preferences
{
    public partial class PreferenceManager : Java.Lang.Object
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return SharedPreferencesImpl.Get(context.PackageName + "_preferences");
        }
    }
}
