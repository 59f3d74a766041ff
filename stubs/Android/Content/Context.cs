// Stand-in for Android.Content.Context and ContextWrapper: the app's access to the device
// (system services, resources, permissions, starting activities). Every context shares the one device.
using System;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public enum TrimMemory
    {
        RunningModerate = 5,
        RunningLow = 10,
        RunningCritical = 15,
        UiHidden = 20,
        Background = 40,
        Moderate = 60,
        Complete = 80,
    }

    public abstract partial class Context : Java.Lang.Object
    {
        public const string ClipboardService = "clipboard";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string NotificationService = "notification";
        public const string WindowService = "window";

        private ContentResolver contentResolver;
        private Resources.Theme theme;

        public virtual Context ApplicationContext => (Context)Stubs.Device.Application ?? this;

        public virtual string PackageName => Stubs.Device.PackageName;

        public virtual PackageManager PackageManager => PackageManager.Instance;

        public virtual Resources Resources => Resources.System;

        public virtual ContentResolver ContentResolver => contentResolver ??= new ContentResolver(this);

        public virtual Resources.Theme Theme => theme ??= Resources.NewTheme();

        /// <summary>A system service by its name, as the device provides it (see Stubs.Device.GetSystemService).</summary>
        public virtual Java.Lang.Object GetSystemService(string name) => Stubs.Device.GetSystemService(this, name);

        public virtual void StartActivity(Intent intent) => Stubs.Device.StartActivity(this, intent, -1);

        public virtual Permission CheckSelfPermission(string permission) => Stubs.Device.IsGranted(permission) ? Permission.Granted : Permission.Denied;

        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => Resources.GetDrawable(id);

        public TypedArray ObtainStyledAttributes(int[] attrs) => Theme.ObtainStyledAttributes(attrs);
    }

    /// <summary>The plain context that every wrapper (application, activity) stands on.</summary>
    internal sealed partial class ContextImpl : Context
    {
    }

    public partial class ContextWrapper : Context
    {
        private Context baseContext;

        public ContextWrapper(Context baseContext)
        {
            this.baseContext = baseContext;
        }

        protected ContextWrapper() { }

        /// <summary>
        /// This stub ignores both arguments, where Xamarin's binding uses them to wrap an existing
        /// Java object.
        /// </summary>
        protected ContextWrapper(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        /// <summary>
        /// When no base context was given, this stub makes a new ContextImpl, where Android's
        /// getBaseContext returns null.
        /// </summary>
        public Context BaseContext => baseContext ??= new ContextImpl();
    }
}
