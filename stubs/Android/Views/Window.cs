// Stand-in for Android.Views.Window, IWindowManager and Display: an activity's or dialog's window holding
// its content under a decor view, and the screen of 1080 x 1920 pixels at density 3.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags { Fullscreen = 0x400, DrawsSystemBarBackgrounds = unchecked((int)0x80000000) }

    public enum WindowFeatures { NoTitle = 1, ActionBarOverlay = 9 }

    [Flags]
    public enum SoftInput { StateUnspecified = 0, StateHidden = 2, StateVisible = 4, AdjustResize = 16 }

    public partial class Window : Java.Lang.Object
    {
        public Window(Context context)
        {
            Context = context;
            DecorView = new Android.Widget.FrameLayout(context);
            DecorView.DispatchAttached(true);
        }

        public Context Context { get; }

        /// <summary>The window's top view; the content (SetContentView, AddContentView) is its children.</summary>
        public ViewGroup DecorView { get; }

        public WindowManagerFlags Flags { get; private set; }

        public SoftInput SoftInputMode { get; private set; }

        public int Width { get; private set; } = ViewGroup.LayoutParams.MatchParent;

        public int Height { get; private set; } = ViewGroup.LayoutParams.MatchParent;

        public void SetContentView(View view)
        {
            DecorView.RemoveAllViews();
            if (view != null)
            {
                // The view goes straight under the decor view and keeps its own layout parameters
                // if it has any; Android's window puts it in a content frame inside the decor view
                // with match-parent parameters.
                DecorView.AddView(view, view.LayoutParameters ?? new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            }
        }

        public void AddContentView(View view, ViewGroup.LayoutParams @params) => DecorView.AddView(view, @params);

        public T FindViewById<T>(int id) where T : View => DecorView.FindViewById<T>(id);

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);

        /// <summary>
        /// This always returns true and records nothing, whereas Android's window throws once
        /// content has been added.
        /// </summary>
        public bool RequestFeature(WindowFeatures featureId) => true;

        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;

        public void SetBackgroundDrawable(Drawable drawable) => DecorView.SetBackgroundDrawable(drawable);

        public void SetBackgroundDrawableResource(int resId) => DecorView.SetBackgroundResource(resId);

        /// <summary>
        /// This does nothing; Android's window recolors the navigation bar.
        /// </summary>
        public void SetNavigationBarColor(Color color) { }

        public void SetLayout(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }

    public partial class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    /// <summary>The window service (Context.WindowService) of the stand-in device.</summary>
    public partial class WindowManagerImpl : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public partial class Display : Java.Lang.Object
    {

        public void GetRealMetrics(DisplayMetrics outMetrics) => outMetrics.SetTo(new DisplayMetrics());
    }
}
