/*
 * Android application class for the app. It keeps its own instance in a static field from OnCreate
 * onward and tracks whether the app is in the background through activity lifecycle callbacks. It
 * also passes the system's low-memory and trim-memory signals on to Glide's image cache.
 * GetInstance returns null until OnCreate has run.
 */
using System;
using Android.App;
using Android.Content.Res;
using Com.Bumptech.Glide;
using Ghost.Shared.Util;

namespace Ghost.Droid
{
	/// <summary>
	/// LargeHeap asks Android for a larger heap for this process.
	/// </summary>
	[Application(LargeHeap = true)]
	public class App : Application
	{
		public App(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{
			// The callback flips the background flag. A pause sets it true and a resume sets it
			// false, so when one activity replaces another it is briefly true.
			RegisterActivityLifecycleCallbacks(new LifeCycleCallbacks(background =>
			{
				this.background = background;
			}));
		}

		private class LifeCycleCallbacks : Java.Lang.Object, IActivityLifecycleCallbacks
		{
			private readonly Action<bool> stateChangeEvent;

			public LifeCycleCallbacks(Action<bool> stateChangeEvent)
			{
				this.stateChangeEvent = stateChangeEvent;
			}

			public void OnActivityCreated(Android.App.Activity activity, Android.OS.Bundle savedInstanceState)
			{
			}

			public void OnActivityDestroyed(Android.App.Activity activity)
			{
			}

			public void OnActivityPaused(Android.App.Activity activity)
			{
				stateChangeEvent?.Invoke(true);
			}

			public void OnActivityResumed(Android.App.Activity activity)
			{
				stateChangeEvent?.Invoke(false);
			}

			public void OnActivitySaveInstanceState(Android.App.Activity activity, Android.OS.Bundle outState)
			{
			}

			public void OnActivityStarted(Android.App.Activity activity)
			{
			}

			public void OnActivityStopped(Android.App.Activity activity)
			{
			}
		}

		private static App instance;

		private bool background;

		public bool IsBackground() => background;

		public override void OnCreate()
		{
			base.OnCreate();
			instance = this;

			Logger.Write("oncreate");
		}

		public static App GetInstance()
		{
			return instance;
		}

		public override void OnTerminate()
		{
			base.OnTerminate();

			Logger.Write("terminate");
		}

		public override void OnLowMemory()
		{
			base.OnLowMemory();

			Glide.Get(this).ClearMemory();

			Logger.Write("low meneory");
		}

		public override void OnTrimMemory([Android.Runtime.GeneratedEnum] Android.Content.TrimMemory level)
		{
			base.OnTrimMemory(level);

			// The Android trim level is cast to its integer value, which is what Glide's
			// TrimMemory takes.
			Glide.Get(this).TrimMemory((int)level);

			Logger.Write("trim meneory");
		}
	}
}
