/*
 * Posts a system notification whose tap opens PeersActivity with the type, the peer and an
 * optional public key as intent extras. One shared instance holds a counter that goes up by one
 * before each post.
 */
using Android.Content;
using Android.App;
using Android.Support.V4.App;
using Ghost.Droid.Peers;

namespace Ghost.Droid.Util {
   public class NotificationGenerator {

      private static NotificationGenerator instance;
      /// <summary>
      /// Starts at 3434, so the first notification uses 3435; the same number serves as both the
      /// pending intent's request code and the notification id.
      /// </summary>
      private int code = 3434;

      private NotificationGenerator() {
      }

      public static NotificationGenerator GetInstance() {
         if (instance == null) {
            instance = new NotificationGenerator();
         }
         return instance;
      }

      public void Gererate(Context context, string title, string body, string type, string peer, string publicKey = null) {
         code++;
         Intent intent = new Intent(context, typeof(PeersActivity));
         // ClearTop finishes an open PeersActivity and starts it anew, so OnCreate reads these
         // extras.
         intent.AddFlags(ActivityFlags.ClearTop);
         intent.PutExtra("type", type);
         intent.PutExtra("peer", peer);
         if (publicKey != null) {
            intent.PutExtra("publicKey", publicKey);
         }
         // A new request code on each call gives each notification its own pending intent with its
         // own extras, and OneShot lets that intent be sent only once.
         PendingIntent pendingIntent = PendingIntent.GetActivity(context, code, intent, PendingIntentFlags.OneShot);
         NotificationCompat.Builder builder = new NotificationCompat.Builder(context)
           .SetSmallIcon(Resource.Drawable.icon)
           .SetContentTitle(title)
           .SetContentText(body)
           .SetAutoCancel(true)
           .SetContentIntent(pendingIntent);
         NotificationManager notificationManager = NotificationManager.FromContext(context);
         // Because the id differs on each call, a new notification is added beside earlier ones
         // instead of replacing them.
         notificationManager.Notify(code, builder.Build());
      }
   }
}
