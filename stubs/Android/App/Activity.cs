// Stand-in for Android.App.Activity: one screen of the app. The device (Stubs.Device, Device.Activities.cs)
// creates it from an intent and calls its lifecycle; SetContentView and AddContentView fill its window,
// which the host prints.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public partial class Activity : ContextThemeWrapper
    {
        internal enum LifeState { Initialized, Created, Started, Resumed, Paused, Stopped, Destroyed }

        internal LifeState State = LifeState.Initialized;
        internal Activity Caller;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal readonly List<(int requestCode, Result resultCode, Intent data)> PendingResults = new List<(int, Result, Intent)>();
        internal readonly HashSet<WindowFeatures> Features = new HashSet<WindowFeatures>();

        private Window window;
        private ActionBar actionBar;
        private string title;
        private bool finishing;

        public Activity() { }

        protected Activity(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        public Intent Intent { get; set; }

        public Application Application => Stubs.Device.Application;

        public Window Window => window ??= new Window(this);

        /// <summary>The framework action bar; none without a title bar.</summary>
        public virtual ActionBar ActionBar => Features.Contains(WindowFeatures.NoTitle) ? null : actionBar ??= new ActionBar(this);

        public string Title
        {
            get => title ?? Label;
            set
            {
                title = value;
                OnTitleChanged(value);
            }
        }

        /// <summary>The label of the activity's [Activity] attribute.</summary>
        internal string Label => ((ActivityAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ActivityAttribute)))?.Label;

        internal virtual void OnTitleChanged(string title) { }

        public bool IsFinishing => finishing;

        public bool IsDestroyed => State == LifeState.Destroyed;

        /// <summary>
        /// Records the feature and always returns true. Android's Activity instead reports whether
        /// the feature is supported, and it throws when called after content has been added to the
        /// window.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures feature)
        {
            Features.Add(feature);
            return true;
        }

        public void SetContentView(View view) => Window.SetContentView(view);

        public void AddContentView(View view, ViewGroup.LayoutParams layoutParams) => Window.AddContentView(view, layoutParams);


        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
                action();
            else
                Looper.MainLooper.Enqueue(action, 0, this);
        }

        public override void StartActivity(Intent intent) => Stubs.Device.StartActivity(this, intent, -1);

        public virtual void StartActivityForResult(Intent intent, int requestCode) => Stubs.Device.StartActivity(this, intent, requestCode);

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public virtual void Finish()
        {
            if (finishing)
                return;
            finishing = true;
            Looper.MainLooper.Enqueue(() => Stubs.Device.FinishActivity(this), 0, null);
        }

        public void RequestPermissions(string[] permissions, int requestCode) => Stubs.Device.RequestPermissions(this, permissions, requestCode);

        protected virtual void OnCreate(Bundle savedInstanceState) => Application?.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));

        protected virtual void OnStart() => Application?.Dispatch(c => c.OnActivityStarted(this));

        protected virtual void OnRestart() { }

        protected virtual void OnResume() => Application?.Dispatch(c => c.OnActivityResumed(this));

        protected virtual void OnPause() => Application?.Dispatch(c => c.OnActivityPaused(this));

        protected virtual void OnStop() => Application?.Dispatch(c => c.OnActivityStopped(this));

        protected virtual void OnDestroy() => Application?.Dispatch(c => c.OnActivityDestroyed(this));

        protected virtual void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data) { }

        public virtual void OnBackPressed() => Finish();

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults) { }

        // The device drives the lifecycle through these.
        internal void PerformCreate()
        {
            State = LifeState.Created;
            // This stub always passes a null bundle and does not check that an override called the
            // base OnCreate. Android passes the saved state when it recreates an activity, and it
            // throws SuperNotCalledException if the base method was skipped.
            OnCreate(null);
        }

        internal void PerformStart()
        {
            if (State == LifeState.Stopped)
                OnRestart();
            State = LifeState.Started;
            OnStart();
        }

        internal void PerformResume()
        {
            foreach (var (requestCode, resultCode, data) in PendingResults.ToList())
            {
                PendingResults.RemoveAt(0);
                OnActivityResult(requestCode, resultCode, data);
            }
            State = LifeState.Resumed;
            OnResume();
        }

        internal void PerformPause()
        {
            State = LifeState.Paused;
            OnPause();
        }

        internal void PerformStop()
        {
            State = LifeState.Stopped;
            OnStop();
        }

        internal void PerformDestroy()
        {
            // Every destroy marks the activity as finishing here. In Android, IsFinishing becomes
            // true only through Finish, so an activity destroyed for a configuration change
            // reports false.
            finishing = true;
            State = LifeState.Destroyed;
            OnDestroy();
        }

        internal void PerformPermissionsResult(int requestCode, string[] permissions, Permission[] results) => OnRequestPermissionsResult(requestCode, permissions, results);

        internal bool PerformOptionsItemSelected(IMenuItem item) => OnOptionsItemSelected(item);
    }
}
