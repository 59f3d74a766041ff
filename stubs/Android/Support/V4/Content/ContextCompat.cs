// Stand-in for Android.Support.V4.Content.ContextCompat: asks the context, which knows what the
// device has granted.
using Android.Content;

namespace Android.Support.V4.Content
{
    public partial class ContextCompat : Java.Lang.Object
    {
        /// <summary>0 (Permission.Granted) or -1 (Permission.Denied).</summary>
        public static int CheckSelfPermission(Context context, string permission)
        {
            return (int)context.CheckSelfPermission(permission);
        }
    }
}
