// Stand-in for Android.Net.ConnectivityManager and NetworkInfo: the active network is up unless
// the host has set the device offline (Stubs.Device.Online).
namespace Android.Net
{
    public partial class ConnectivityManager : Java.Lang.Object
    {
        /// <summary>The active network, or null when the device is offline.</summary>
        public NetworkInfo ActiveNetworkInfo => Stubs.Device.Online ? new NetworkInfo() : null;
    }

    public partial class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => true;
    }
}
