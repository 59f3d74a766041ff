// Stand-in for Android.Views.View: an object that keeps its properties and fires its events; nothing is drawn.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public interface IViewParent
    {
        IViewParent Parent { get; }
    }

    public partial class View : Java.Lang.Object
    {
        private static int lastId;
        private IOnClickListener clickListener;
        private IOnLongClickListener longClickListener;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public int Id { get; set; } = -1;

        public static int GenerateViewId() => System.Threading.Interlocked.Increment(ref lastId);

        public ViewStates Visibility { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public IViewParent Parent { get; internal set; }

        public bool IsAttachedToWindow { get; private set; }

        public bool Enabled { get; set; } = true;

        public bool Clickable { get; set; }

        public bool Focusable { get; set; }

        public float Alpha { get; set; } = 1;

        public float TranslationY { get; set; }

        public float ScaleX { get; set; } = 1;

        public float ScaleY { get; set; } = 1;

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        /// <summary>The background's drawable resource id (0 for none), kept so the screen can name it.</summary>
        public int BackgroundResource { get; private set; }

        public Drawable Background { get; set; }

        public void SetBackgroundColor(Color color) => SetBackgroundDrawable(new ColorDrawable(color));

        public void SetBackgroundResource(int resid)
        {
            BackgroundResource = resid;
            Background = null;
        }

        public void SetBackgroundDrawable(Drawable background)
        {
            Background = background;
            BackgroundResource = 0;
        }

        // Nothing is laid out: a view's size is the fixed size its layout parameters ask for, else 0.
        public int Width => LayoutParameters != null && LayoutParameters.Width > 0 ? LayoutParameters.Width : 0;

        public int Height => LayoutParameters != null && LayoutParameters.Height > 0 ? LayoutParameters.Height : 0;

        public int MeasuredHeight => Height;

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) { }

        /// <summary>
        /// Always (0, 0) in this stub; Android gives the view's top-left corner on the screen.
        /// </summary>
        public void GetLocationOnScreen(int[] location)
        {
            location[0] = 0;
            location[1] = 0;
        }

        /// <summary>
        /// Null even while attached, unlike Android, where an attached view returns its window's
        /// token.
        /// </summary>
        public Android.OS.IBinder WindowToken => null;

        public bool RequestFocus() => Focusable;

        /// <summary>
        /// Asking for -1 here matches any view that has no id, while Android returns null for that
        /// id.
        /// </summary>
        public virtual T FindViewById<T>(int id) where T : View => Id == id ? this as T : null;

        // Events and listeners. Xamarin's Click/LongClick/Touch events stand for the Java listeners.
        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        public event EventHandler<TouchEventArgs> Touch;

        /// <summary>Whether a tap or a hold does something here (a handler or listener is set).</summary>
        public bool HasClickHandlers => Click != null || clickListener != null || LongClick != null || longClickListener != null || Touch != null;

        public virtual bool PerformClick()
        {
            if (Click == null && clickListener == null)
            {
                return false;
            }
            Click?.Invoke(this, EventArgs.Empty);
            clickListener?.OnClick(this);
            return true;
        }

        public virtual bool PerformLongClick()
        {
            bool handled = false;
            if (LongClick != null)
            {
                var args = new LongClickEventArgs(true);
                LongClick(this, args);
                handled = args.Handled;
            }
            if (longClickListener != null)
            {
                handled |= longClickListener.OnLongClick(this);
            }
            return handled;
        }

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }
            return OnTouchEvent(e);
        }

        /// <summary>A release over a view that takes a click performs it, as a tap does.</summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            // Unlike Android, a disabled clickable view here reports the touch as unhandled, and
            // an Up clicks with no earlier Down and no bounds check.
            bool clickable = Enabled && (Clickable || Click != null || clickListener != null);
            if (clickable && e.Action == MotionEventActions.Up)
            {
                PerformClick();
            }
            return clickable;
        }

        public Animations.Animation Animation { get; private set; }

        /// <summary>Runs the animation by the clock: its listener hears the start now and the end after Duration.</summary>
        public void StartAnimation(Animations.Animation animation)
        {
            Animation = animation;
            animation.Run(() =>
            {
                if (Animation == animation)
                {
                    Animation = null;
                }
            });
        }

        public bool Post(Action action) => new Android.OS.Handler().Post(action);

        public bool Post(Java.Lang.IRunnable action) => new Android.OS.Handler().Post(action);

        public bool PostDelayed(Action action, long delayMillis) => new Android.OS.Handler().PostDelayed(action, delayMillis);

        public bool PostDelayed(Java.Lang.IRunnable action, long delayMillis) => new Android.OS.Handler().PostDelayed(action, delayMillis);

        internal void DispatchAttached(bool attached)
        {
            if (IsAttachedToWindow == attached)
            {
                return;
            }
            IsAttachedToWindow = attached;
            if (this is ViewGroup group)
            {
                foreach (var child in group.Children)
                {
                    child.DispatchAttached(attached);
                }
            }
            // Children hear the change before this view does; on Android a group is told it is
            // attached before its children and detached after them.
            if (attached)
            {
                OnAttachedToWindow();
            }
            else
            {
                OnDetachedFromWindow();
            }
        }

        protected virtual void OnAttachedToWindow() { }

        protected virtual void OnDetachedFromWindow() { }

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public interface IOnLongClickListener
        {
            bool OnLongClick(View v);
        }

        public partial class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }

            public bool Handled { get; set; }
        }

        public partial class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }
    }
}
