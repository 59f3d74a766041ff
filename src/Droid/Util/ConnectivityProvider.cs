/*
 * Lazily creates one shared instance that reports whether the device's active network is
 * connected, asking the system connectivity service on each call.
 */
using Android.Content;
using Android.Net;

namespace Ghost.Droid.Util {
   public class ConnectivityProvider {

      private static ConnectivityProvider instance;

      private ConnectivityProvider() {
      }

      public static ConnectivityProvider GetInstance() {
         if (instance == null) {
            instance = new ConnectivityProvider();
         }
         return instance;
      }

      public bool IsOnline(Context context) {

         ConnectivityManager connectivityManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
         NetworkInfo networkInfo = connectivityManager.ActiveNetworkInfo;

         // Having no active network at all counts as offline.
         if (networkInfo == null) {
            return false;
         }

         return networkInfo.IsConnected;
      }
   }
}
