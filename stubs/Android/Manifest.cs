// Stand-in for Android.Manifest: the names of the permissions the app asks for.
namespace Android
{
    public partial class Manifest
    {
        public partial class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
        }
    }
}
