// Stand-in for Android.Support.V4.Content.FileProvider: hands out content URIs for the app's files,
// content://AUTHORITY/root/ABSOLUTE-PATH, which the ContentResolver stand-in maps back to the file.
using Android.Content;

namespace Android.Support.V4.Content
{
    public partial class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            return Android.Net.Uri.Parse("content://" + authority + "/root" + Android.Net.Uri.Encode(file.AbsolutePath, "/"));
        }
    }
}
