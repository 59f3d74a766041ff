// Stand-in for Android.App.Application: the app's process-wide object, its memory callbacks and
// the activity lifecycle callbacks it registers (called from the activities' base lifecycle methods).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public partial interface IActivityLifecycleCallbacks
    {
        void OnActivityCreated(Activity activity, Bundle savedInstanceState);

        void OnActivityStarted(Activity activity);

        void OnActivityResumed(Activity activity);

        void OnActivityPaused(Activity activity);

        void OnActivityStopped(Activity activity);

        void OnActivitySaveInstanceState(Activity activity, Bundle outState);

        void OnActivityDestroyed(Activity activity);
    }

    public partial class Application : ContextWrapper
    {
        private readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();

        public Application() : base(new ContextImpl()) { }

        /// <summary>
        /// Ignores both arguments; in Xamarin.Android this constructor wraps the existing Java
        /// object they name.
        /// </summary>
        protected Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(new ContextImpl()) { }

        public override Context ApplicationContext => this;

        public virtual void OnCreate() { }

        public virtual void OnTerminate() { }

        public virtual void OnLowMemory() { }

        public virtual void OnTrimMemory(Android.Content.TrimMemory level) { }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => callbacks.Add(callback);

        internal void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            foreach (var callback in callbacks.ToArray())
                call(callback);
        }
    }
}
