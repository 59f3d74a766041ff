// Stand-in for Android.OS.Build: the device runs Android 9 (API 28).
namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Kitkat = 19,
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
    }

    public static partial class Build
    {
        public static string Manufacturer = "Stubs";

        public static string Model = "Stand-in";

        public static partial class VERSION
        {
            public static BuildVersionCodes SdkInt = BuildVersionCodes.P;

            public static string Release = "9";
        }
    }
}
