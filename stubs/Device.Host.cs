// Stand-in for the device's owner: starts the app as the launcher does and carries out the host's
// commands (README, "Run the app"), returning what the screen then shows. example/Program.cs reads
// the commands; tests can call Start and Command the same way.
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using State = Android.App.Activity.LifeState;

namespace Stubs
{
    public static partial class Device
    {
        /// <summary>
        /// Starts the app in the assembly: its Application subclass made through the (IntPtr, JniHandleOwnership)
        /// constructor, OnCreate, then the activity marked MainLauncher. Returns the first screen. The device's
        /// storage is $HOME; the Firebase replacement's folder comes from GHOST_FIREBASE_DIR.
        /// </summary>
        public static string Start(Assembly app)
        {
            // The app's own storage (SpecialFolder.Personal, $HOME/Documents here) exists on a device from the install on.
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal, System.Environment.SpecialFolderOption.Create);
            Looper.MainLooper.Run(() =>
            {
                var types = app.GetTypes();
                var applicationType = types.Single(t => t.IsSubclassOf(typeof(Application)) && !t.IsAbstract);
                Application = (Application)Activator.CreateInstance(applicationType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer }, null);
                Application.OnCreate();
                var main = types.Single(t => ((ActivityAttribute)Attribute.GetCustomAttribute(t, typeof(ActivityAttribute)))?.MainLauncher == true);
                var intent = new Intent(Application, main).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).AddFlags(ActivityFlags.NewTask);
                StartActivity(Application, intent, -1);
            });
            Settle();
            return Screen();
        }

        /// <summary>Lets the main loop run what is due now and what that posts in turn.</summary>
        public static void Settle()
        {
            for (int i = 0; i < 10; i++)
                Looper.MainLooper.Idle();
        }

        /// <summary>
        /// Carries out one host command and returns its output followed by the screen; null for `quit`.
        /// </summary>
        public static string Command(string line)
        {
            var parts = (line ?? "quit").Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return "";
            string output;
            int n = 0;
            bool numbered = parts.Length > 1 && int.TryParse(parts[1], out n);
            if (parts[0] == "quit")
                return null;
            try
            {
                output = Do(parts, line, numbered, n);
            }
            catch (AggregateException e)
            {
                // An exception that escapes the app on the main thread (Android would crash the app).
                output = "uncaught exception on the main thread: " + e.InnerException;
            }
            Settle();
            return (output == null ? "" : output + "\n") + Screen();
        }

        private static string Do(string[] parts, string line, bool numbered, int n)
        {
            string output = null;
            switch (parts[0])
            {
                case "screen":
                    break;
                case "tap":
                case "hold":
                    if (!numbered || !(parts[0] == "tap" ? Stubs.Screen.Tap(n) : Stubs.Screen.Hold(n)))
                        output = "no view " + (parts.Length > 1 ? parts[1] : "given") + " to " + parts[0];
                    break;
                case "type":
                    string text = numbered ? line.Trim().Substring(line.Trim().IndexOf(parts[1], parts[0].Length, StringComparison.Ordinal) + parts[1].Length).TrimStart() : null;
                    if (!numbered || !Stubs.Screen.Type(n, text))
                        output = "no view " + (parts.Length > 1 ? parts[1] : "given") + " to type into";
                    break;
                case "back":
                    Back();
                    break;
                case "up":
                    if (!Up())
                        output = "no up button";
                    break;
                case "wait":
                    if (!numbered)
                        output = "wait needs milliseconds";
                    else
                        System.Threading.Thread.Sleep(n);
                    break;
                case "pick":
                    var files = parts.Skip(1).Select(f => System.IO.Path.GetFullPath(f)).ToArray();
                    output = Pick(files);
                    break;
                case "cancel":
                    output = Cancel();
                    break;
                case "mic":
                    if (parts.Length < 2)
                        output = "mic needs a file";
                    else
                        MicrophoneFile = System.IO.Path.GetFullPath(parts[1]);
                    break;
                case "offline":
                case "online":
                    Online = parts[0] == "online";
                    break;
                case "home":
                    Home();
                    break;
                case "resume":
                    Resume();
                    break;
                case "notifications":
                    output = Looper.MainLooper.Run(() => Notifications.Count == 0 ? "no notifications"
                        : string.Join("\n", Notifications.Select((entry, i) => (i + 1) + ". " + entry.notification)));
                    break;
                case "open":
                    if (!numbered || !Open(n))
                        output = "no notification " + (parts.Length > 1 ? parts[1] : "given");
                    break;
                case "opened":
                    output = Looper.MainLooper.Run(() => Opened.Count == 0 ? "nothing opened" : string.Join("\n", Opened.Select((o, i) => (i + 1) + ". " + o)));
                    break;
                default:
                    output = "unknown command: " + parts[0];
                    break;
            }
            return output;
        }

        /// <summary>Opens notification n (from 1) as a tap on it does: its content intent is sent; an auto-cancel one goes.</summary>
        public static bool Open(int n) => Looper.MainLooper.Run(() =>
        {
            if (n < 1 || n > Notifications.Count)
                return false;
            var notification = Notifications[n - 1].notification;
            if (notification.AutoCancel)
                Notifications.RemoveAt(n - 1);
            try
            {
                notification.ContentIntent?.Send();
            }
            catch (PendingIntent.CanceledException)
            {
                return false;
            }
            return true;
        });

        /// <summary>
        /// What the device shows: the top activity's class and title, its views, the dialogs and popup menus
        /// over it (numbered for tap, hold and type), the toasts since the last screen and the notification count.
        /// </summary>
        public static string Screen()
        {
            Stubs.Screen.Clear();
            return Looper.MainLooper.Run(() =>
            {
                var text = new StringBuilder();
                var top = TopActivity;
                if (top == null)
                    text.AppendLine("== app closed");
                else if (InBackground)
                    text.AppendLine("== launcher (the app is in the background; `resume` brings it back)");
                else if (PendingRequest != null)
                    text.AppendLine("== other app: " + PendingRequest + " (answer with `pick FILE...` or `cancel`)");
                else
                {
                    var below = Activities.Count > 1 ? " over " + string.Join(", ", Activities.Take(Activities.Count - 1).Reverse().Select(a => a.GetType().Name)) : "";
                    text.AppendLine("== " + top.GetType().Name + " \"" + TitleOf(top) + "\"" + (HasUp(top) ? " [up]" : "") + below);
                    // Only the topmost window takes touches: a shown dialog covers the activity and the dialogs below it.
                    var shown = Dialogs.Where(d => d.OwnerActivity == null || d.OwnerActivity == top).ToList();
                    text.Append(Stubs.Screen.Tree(top.Window, 1, shown.Count == 0));
                    foreach (var dialog in shown)
                    {
                        text.AppendLine("-- dialog " + dialog.GetType().Name);
                        text.Append(Stubs.Screen.Tree(dialog.Window, 1, dialog == shown[shown.Count - 1]));
                    }
                    Android.Widget.PopupMenu[] popups;
                    lock (Popups)
                        popups = Popups.ToArray();
                    foreach (var popup in popups)
                    {
                        text.AppendLine("-- popup");
                        text.Append(Stubs.Screen.Tree(popup, 1));
                    }
                }
                lock (Toasts)
                {
                    foreach (var toast in Toasts)
                        text.AppendLine("toast \"" + toast.Replace("\n", "\\n") + "\"");
                    Toasts.Clear();
                }
                text.AppendLine("notifications: " + Notifications.Count);
                return text.ToString();
            });
        }

        private static string TitleOf(Activity activity)
        {
            if (activity is Android.Support.V7.App.AppCompatActivity compat)
                return compat.SupportActionBar?.Title ?? activity.Title;
            return activity.ActionBar?.Title ?? activity.Title;
        }
    }
}
