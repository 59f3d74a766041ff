// Stand-in for Android.OS.Build: the device runs Android 9 (API 28).
namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Kitkat = 19,
        Lollipop = 21,
        N = 24,
        P = 28,
    }

    public static partial class Build
    {
        public static partial class VERSION
        {
            public static BuildVersionCodes SdkInt = BuildVersionCodes.P;
        }
    }
}
