// Stand-in for Android.Views.KeyEvent, Keycode and MotionEvent and ScaleGestureDetector: the key and
// touch events a host sends, and the pinch that a scale detector reads from two fingers.
namespace Android.Views
{
    public enum Keycode { Back = 4, Enter = 66, Del = 67 }

    public enum KeyEventActions { Down = 0, Up = 1 }

    public partial class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }

        public Keycode KeyCode { get; }
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, PointerDown = 5, PointerUp = 6 }

    public partial class MotionEvent : Java.Lang.Object
    {
        private float[] pointers;

        /// <summary>
        /// metaState is dropped here, while Android keeps it on the event; the event holds exactly
        /// one pointer.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
            => new MotionEvent { Action = action, DownTime = downTime, EventTime = eventTime, pointers = new[] { x, y } };

        /// <summary>An event of one or more fingers, given as x, y pairs (the host's pinch uses two).</summary>
        internal static MotionEvent Obtain(MotionEventActions action, params float[] xy)
            => new MotionEvent { Action = action, DownTime = System.Environment.TickCount64, EventTime = System.Environment.TickCount64, pointers = xy };

        public MotionEventActions Action { get; private set; }

        public long DownTime { get; private set; }

        public long EventTime { get; private set; }

        public float X => pointers[0];

        public float Y => pointers[1];

        public float GetX() => X;

        public float GetY() => Y;

        public float GetX(int pointerIndex) => pointers[pointerIndex * 2];

        public float GetY(int pointerIndex) => pointers[pointerIndex * 2 + 1];

        public int PointerCount => pointers.Length / 2;
    }
}

namespace Android.Views
{
    public partial class ScaleGestureDetector : Java.Lang.Object
    {
        private readonly IOnScaleGestureListener listener;
        private float span;

        public ScaleGestureDetector(Android.Content.Context context, IOnScaleGestureListener listener)
        {
            this.listener = listener;
        }

        public bool IsInProgress { get; private set; }

        /// <summary>The span between the two fingers now over the span at the last scale.</summary>
        public float ScaleFactor { get; private set; } = 1;

        public float CurrentSpan { get; private set; }

        public bool OnTouchEvent(MotionEvent e)
        {
            bool twoFingers = e.PointerCount >= 2 && e.Action != MotionEventActions.PointerUp && e.Action != MotionEventActions.Up && e.Action != MotionEventActions.Cancel;
            if (!twoFingers)
            {
                if (IsInProgress)
                {
                    IsInProgress = false;
                    listener.OnScaleEnd(this);
                }
                return true;
            }
            float dx = e.GetX(1) - e.GetX(0);
            float dy = e.GetY(1) - e.GetY(0);
            // Only the first two pointers are measured; Android averages every pointer's distance
            // from their focal point, which gives the same span for exactly two fingers.
            CurrentSpan = (float)System.Math.Sqrt(dx * dx + dy * dy);
            // Scaling begins on the first two-finger event here; Android first waits for the span
            // to move past a slop distance and reach a minimum span.
            if (!IsInProgress)
            {
                span = CurrentSpan;
                ScaleFactor = 1;
                IsInProgress = listener.OnScaleBegin(this);
            }
            else if (span > 0)
            {
                ScaleFactor = CurrentSpan / span;
                if (listener.OnScale(this))
                {
                    span = CurrentSpan;
                }
            }
            return true;
        }

        public interface IOnScaleGestureListener
        {
            bool OnScale(ScaleGestureDetector detector);

            bool OnScaleBegin(ScaleGestureDetector detector);

            void OnScaleEnd(ScaleGestureDetector detector);
        }

        public partial class SimpleOnScaleGestureListener : Java.Lang.Object, IOnScaleGestureListener
        {
            public virtual bool OnScale(ScaleGestureDetector detector) => false;

            public virtual bool OnScaleBegin(ScaleGestureDetector detector) => true;

            public virtual void OnScaleEnd(ScaleGestureDetector detector) { }
        }
    }
}
