// Stand-in for Android.OS.Environment: the shared ("external") storage is the folder sdcard under
// the device's HOME.
namespace Android.OS
{
    public static partial class Environment
    {
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile) + "/sdcard");
    }
}
