// Stand-in for Android.Widget.ProgressBar and SeekBar: a progress between 0 and Max; a user's drag tells
// the seek bar's listener.
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Widget
{
    public partial class ProgressBar : View
    {
        private int progress;

        public ProgressBar(Context context) : base(context) { }

        /// <summary>
        /// Lowering Max here leaves a larger progress as it is, whereas Android's setMax pulls the
        /// progress down to the new maximum.
        /// </summary>
        public int Max { get; set; } = 100;

        public int Progress
        {
            get => progress;
            set => SetProgress(value, false);
        }

        public Drawable ProgressDrawable { get; set; }

        /// <summary>
        /// The animate flag is ignored and the value is set at once.
        /// </summary>
        public void SetProgress(int value, bool animate) => ChangeProgress(value, false);

        internal virtual void ChangeProgress(int value, bool fromUser)
        {
            progress = System.Math.Max(0, System.Math.Min(Max, value));
        }
    }

    public partial class SeekBar : ProgressBar
    {
        private IOnSeekBarChangeListener listener;

        public SeekBar(Context context) : base(context)
        {
            Focusable = true;
        }

        /// <summary>
        /// This does nothing; Android's SeekBar draws the given thumb.
        /// </summary>
        public void SetThumb(Drawable thumb) { }

        public void SetOnSeekBarChangeListener(IOnSeekBarChangeListener l) => listener = l;

        internal override void ChangeProgress(int value, bool fromUser)
        {
            int before = Progress;
            base.ChangeProgress(value, fromUser);
            if (Progress != before)
            {
                listener?.OnProgressChanged(this, Progress, fromUser);
            }
        }

        /// <summary>A user drags the thumb to the value: start tracking, the progress change, stop tracking.</summary>
        internal void Drag(int value)
        {
            listener?.OnStartTrackingTouch(this);
            ChangeProgress(value, true);
            listener?.OnStopTrackingTouch(this);
        }

        public interface IOnSeekBarChangeListener
        {
            void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser);

            void OnStartTrackingTouch(SeekBar seekBar);

            void OnStopTrackingTouch(SeekBar seekBar);
        }
    }
}
