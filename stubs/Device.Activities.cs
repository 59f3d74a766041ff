// Stand-in for the device's activity manager and window list: the app, its back stack of activities
// with their lifecycle, the dialogs shown, the notifications posted, the permissions granted and the
// system services. Everything here runs on the main thread (the public calls go there themselves).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using State = Android.App.Activity.LifeState;

namespace Stubs
{
    public static partial class Device
    {
        /// <summary>The installed app's package name.</summary>
        public static string PackageName = "com.cynetor.Ghost";

        /// <summary>The app's Application object, once started.</summary>
        public static Application Application;

        /// <summary>The back stack: the last activity is on top.</summary>
        public static readonly List<Activity> Activities = new List<Activity>();

        /// <summary>The dialogs shown, the last one in front.</summary>
        public static readonly List<Dialog> Dialogs = new List<Dialog>();

        /// <summary>The notifications posted and not cancelled, oldest first.</summary>
        public static readonly List<(int id, Notification notification)> Notifications = new List<(int, Notification)>();

        /// <summary>The permissions the user has allowed (none at first).</summary>
        public static readonly HashSet<string> GrantedPermissions = new HashSet<string>();

        /// <summary>The app was sent to the background (host `home`).</summary>
        public static bool InBackground { get; private set; }

        public static Activity TopActivity => Activities.LastOrDefault();

        internal static bool IsGranted(string permission) => GrantedPermissions.Contains(permission);

        internal static Java.Lang.Object GetSystemService(Context context, string name)
        {
            switch (name)
            {
                case Context.ConnectivityService:
                    return new Android.Net.ConnectivityManager();
                case Context.WindowService:
                    return new WindowManagerImpl();
                case Context.InputMethodService:
                    return new Android.Views.InputMethods.InputMethodManager();
                case Context.ClipboardService:
                    return new ClipboardManager();
                case Context.NotificationService:
                    return NotificationManager.Instance;
                default:
                    return null;
            }
        }

        private static Type ActivityType(Intent intent)
        {
            var component = intent.Component;
            if (component == null)
                return null;
            var type = component.Type ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(component.ClassName)).FirstOrDefault(t => t != null);
            return type != null && typeof(Activity).IsAssignableFrom(type) ? type : null;
        }

        /// <summary>What handles the intent: the app's activity it names, or a device app for its action; null for none.</summary>
        internal static ComponentName Resolve(Intent intent)
        {
            if (ActivityType(intent) != null)
                return intent.Component;
            return ResolveApp(intent);
        }

        /// <summary>Starts the intent's activity after the current message, as Android does; other intents go to the device's apps.</summary>
        internal static void StartActivity(Context from, Intent intent, int requestCode)
        {
            var type = ActivityType(intent);
            var caller = requestCode >= 0 ? from as Activity : null;
            if (type == null)
            {
                StartApp(from as Activity, intent, requestCode);
                return;
            }
            Looper.MainLooper.Enqueue(() => Launch(type, intent, caller, requestCode), 0, null);
        }

        private static void Launch(Type type, Intent intent, Activity caller, int requestCode)
        {
            // ClearTop: the activities above a running one of the type go, and it is made anew.
            var existing = Activities.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
            if (existing != null && intent.Flags.HasFlag(ActivityFlags.ClearTop))
            {
                foreach (var above in Activities.Skip(Activities.IndexOf(existing)).Reverse().ToList())
                    Destroy(above);
            }
            InBackground = false;
            var top = TopActivity;
            if (top != null && top.State == State.Resumed)
                top.PerformPause();
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            activity.Caller = caller;
            activity.RequestCode = requestCode;
            Activities.Add(activity);
            activity.PerformCreate();
            if (!activity.IsFinishing)
                activity.PerformStart();
            if (!activity.IsFinishing)
                activity.PerformResume();
            if (!activity.IsFinishing && top != null && top.State == State.Paused)
                top.PerformStop();
        }

        /// <summary>Brings an activity to the front: restarted and started if stopped, its results, then resumed.</summary>
        private static void Bring(Activity activity)
        {
            if (activity.State == State.Stopped || activity.State == State.Created)
                activity.PerformStart();
            if (activity.State != State.Resumed && !activity.IsDestroyed)
                activity.PerformResume();
        }

        internal static void FinishActivity(Activity activity)
        {
            if (activity.IsDestroyed || !Activities.Contains(activity))
                return;
            if (activity == TopActivity)
            {
                if (activity.State == State.Resumed)
                    activity.PerformPause();
                Activities.Remove(activity);
                SendResult(activity);
                if (TopActivity != null && !InBackground && PendingRequest == null)
                    Bring(TopActivity);
            }
            Destroy(activity);
        }

        private static void SendResult(Activity activity)
        {
            if (activity.Caller != null && activity.RequestCode >= 0 && !activity.Caller.IsDestroyed)
                activity.Caller.PendingResults.Add((activity.RequestCode, activity.ResultCode, activity.ResultData));
            activity.Caller = null;
        }

        /// <summary>Takes the activity off the stack through the rest of its lifecycle; its dialogs go with it.</summary>
        private static void Destroy(Activity activity)
        {
            Activities.Remove(activity);
            SendResult(activity);
            if (activity.State == State.Resumed)
                activity.PerformPause();
            if (activity.State == State.Started || activity.State == State.Paused)
                activity.PerformStop();
            foreach (var dialog in Dialogs.Where(d => d.OwnerActivity == activity).ToList())
                dialog.Remove();
            activity.PerformDestroy();
        }

        /// <summary>The system's permission dialog, answered Allow: the activity pauses, gets the result, resumes.</summary>
        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Looper.MainLooper.Enqueue(() =>
            {
                bool resumed = activity.State == State.Resumed;
                if (resumed)
                    activity.PerformPause();
                foreach (var permission in permissions)
                    GrantedPermissions.Add(permission);
                activity.PerformPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray());
                if (resumed && activity == TopActivity && !activity.IsFinishing)
                    Bring(activity);
            }, 0, null);
        }

        /// <summary>The Home key: the top activity pauses and stops, the app is told its UI is hidden.</summary>
        public static void Home() => Looper.MainLooper.Run(() =>
        {
            var top = TopActivity;
            if (InBackground || top == null)
                return;
            InBackground = true;
            if (top.State == State.Resumed)
                top.PerformPause();
            if (top.State == State.Paused || top.State == State.Started)
                top.PerformStop();
            Application?.OnTrimMemory(TrimMemory.UiHidden);
        });

        /// <summary>Back to the app from the launcher: its top activity comes to the front.</summary>
        public static void Resume() => Looper.MainLooper.Run(() =>
        {
            if (!InBackground)
                return;
            InBackground = false;
            if (TopActivity != null && PendingRequest == null)
                Bring(TopActivity);
        });

        /// <summary>The dialog in front of the top activity, if any.</summary>
        public static Dialog TopDialog => Dialogs.LastOrDefault(d => d.OwnerActivity == null || d.OwnerActivity == TopActivity);

        /// <summary>The Back key: the other app in front cancels, else the dialog in front, a popup menu, or the top activity.</summary>
        public static void Back() => Looper.MainLooper.Run(() =>
        {
            if (InBackground)
                return;
            if (PendingRequest != null)
            {
                Cancel();
                return;
            }
            var dialog = TopDialog;
            if (dialog != null)
            {
                if (!dialog.DispatchKey(KeyEventActions.Down, Keycode.Back))
                    dialog.DispatchKey(KeyEventActions.Up, Keycode.Back);
                return;
            }
            Android.Widget.PopupMenu popup;
            lock (Popups)
                popup = Popups.LastOrDefault();
            if (popup != null)
            {
                popup.Dismiss();
                return;
            }
            TopActivity?.OnBackPressed();
        });

        /// <summary>The action bar's up button, when the top activity shows one: OnOptionsItemSelected(Home).</summary>
        public static bool Up() => Looper.MainLooper.Run(() =>
        {
            var top = TopActivity;
            if (InBackground || top == null || !HasUp(top))
                return false;
            top.PerformOptionsItemSelected(new MenuItemImpl(0, Android.Resource.Id.Home, "Up"));
            return true;
        });

        private static bool HasUp(Activity activity)
        {
            if (activity is Android.Support.V7.App.AppCompatActivity compat)
                return compat.SupportActionBar != null && compat.SupportActionBar.IsShowing && compat.SupportActionBar.HomeAsUp;
            return activity.ActionBar != null && activity.ActionBar.IsShowing && activity.ActionBar.HomeAsUp;
        }
    }
}
