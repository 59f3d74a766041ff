// Stand-in for Android.App.Notification, NotificationManager and PendingIntent: posted notifications
// are kept in Stubs.Device.Notifications; the host's `open n` sends one's content intent.
using System;
using Android.Content;

namespace Android.App
{
    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
    }

    public partial class Notification : Java.Lang.Object
    {
        public PendingIntent ContentIntent;

        public int Icon;

        internal string Title;

        internal string Text;

        internal bool AutoCancel;

        public override string ToString() => Title + ": " + Text;
    }

    public partial class PendingIntent : Java.Lang.Object
    {
        private readonly Context context;
        private readonly Intent intent;
        private readonly PendingIntentFlags flags;
        private bool sent;

        private PendingIntent(Context context, Intent intent, PendingIntentFlags flags)
        {
            this.context = context;
            this.intent = intent;
            this.flags = flags;
        }

        internal Intent Intent => intent;

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, new Intent(intent), flags);

        /// <summary>Starts the intent as the system would for the app (a one-shot intent only once).</summary>
        public void Send()
        {
            if (sent && flags.HasFlag(PendingIntentFlags.OneShot))
                throw new CanceledException();
            sent = true;
            Stubs.Device.StartActivity(context, new Intent(intent).AddFlags(ActivityFlags.NewTask), -1);
        }

        public partial class CanceledException : Java.Lang.Exception
        {
        }
    }

    public partial class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();

        private NotificationManager() { }

        public static NotificationManager FromContext(Context context) => Instance;

        /// <summary>Posts the notification, in place of one posted with the same id.</summary>
        public void Notify(int id, Notification notification)
        {
            Stubs.Device.Notifications.RemoveAll(n => n.id == id);
            Stubs.Device.Notifications.Add((id, notification));
        }
    }
}
