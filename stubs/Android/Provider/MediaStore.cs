// Stand-in for Android.Provider.MediaStore: the capture actions and their output extra, the
// media tables' URIs and column "_data", and Images.Media.GetBitmap.
namespace Android.Provider
{
    public partial class MediaStore : Java.Lang.Object
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ActionVideoCapture = "android.media.action.VIDEO_CAPTURE";
        public const string ExtraOutput = "output";

        public partial class Images : Java.Lang.Object
        {
            public partial class Media : Java.Lang.Object
            {
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/images/media");

                /// <summary>Decodes the picture behind the URI; Java.IO.FileNotFoundException when it cannot be opened.</summary>
                public static Android.Graphics.Bitmap GetBitmap(Android.Content.ContentResolver cr, Android.Net.Uri url)
                {
                    // The resolver argument is ignored, so only URIs that
                    // ContentResolver.LocalPath maps to an existing file can be read, whereas
                    // Android opens a stream through the resolver for any provider.
                    string path = Android.Content.ContentResolver.LocalPath(url);
                    if (path == null || !System.IO.File.Exists(path))
                    {
                        throw new Java.IO.FileNotFoundException("No content provider: " + url);
                    }
                    return Android.Graphics.BitmapFactory.DecodeFile(path, new Android.Graphics.BitmapFactory.Options());
                }

                public static partial class InterfaceConsts
                {
                    public const string Data = "_data";
                }
            }
        }

        public partial class Video : Java.Lang.Object
        {
            public partial class Media : Java.Lang.Object
            {
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/video/media");
            }
        }

        public partial class Audio : Java.Lang.Object
        {
            public partial class Media : Java.Lang.Object
            {
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/audio/media");
            }
        }
    }
}
