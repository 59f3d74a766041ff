// Stand-in for the device's media side, for the host and tests: how many pictures Glide keeps in memory.
namespace Stubs
{
    public static partial class Device
    {
        /// <summary>The number of decoded pictures in Glide's memory cache.</summary>
        public static int GlideCachedPictures => Com.Bumptech.Glide.Glide.CachedCount;
    }
}
