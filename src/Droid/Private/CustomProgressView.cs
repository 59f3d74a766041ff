/*
 * Builds a dimming overlay that centres two stacked progress images, one for compression and one
 * for transfer. Both images start hidden at progress 0. Update chooses which one to show by the
 * runtime type of the IPercent it receives: a TransferPercent shows the transfer image and hides
 * the other, and any other IPercent does the reverse. It then writes the fraction, scaled to
 * 0..100, into the visible image only.
 */
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Ghost.Droid.Private
{
    public class CustomProgressView : FrameLayout
    {
        private ImageProgress transferProgress;
        private ImageProgress compressProgress;

        public CustomProgressView(Context context) : base(context)
        {
            InitView();
        }
        /// <summary>
        /// Assigns the field as well as returning the view, so Update can reach the image after
        /// InitView adds it.
        /// </summary>
        private ImageProgress CreateTransferProgress()
        {
            transferProgress = new ImageProgress(Context);
            transferProgress.Progress = 0;
            transferProgress.Visibility = ViewStates.Gone;
            FrameLayout.LayoutParams layoutParams = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            {
                Gravity = GravityFlags.Center
            };
            transferProgress.LayoutParameters = layoutParams;

            return transferProgress;
        }
        private ImageProgress CreateCompressProgress()
        {
            compressProgress = new ImageProgress(Context);
            compressProgress.Progress = 0;
            compressProgress.Visibility = ViewStates.Gone;
            FrameLayout.LayoutParams layoutParams = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            {
                Gravity = GravityFlags.Center
            };
            compressProgress.LayoutParameters = layoutParams;

            return compressProgress;
        }
        private void InitView()
        {
            // Compression is added first and transfer second, so transfer draws on top if both are
            // ever visible.
            AddView(CreateCompressProgress());
            AddView(CreateTransferProgress());

            FrameLayout.LayoutParams layoutParams = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
            {
                Gravity = GravityFlags.Center
            };
            SetBackgroundColor(Android.Graphics.Color.Black);
            // Alpha applies to the whole view and its children, so the progress images are drawn
            // half-transparent over the black fill as well.
            Alpha = 0.5f;
            LayoutParameters = layoutParams;
        }
        public void Update(IPercent percent)
        {
            // Both fields are set during construction through InitView, so these early returns
            // only matter if that setup changes.
            if (transferProgress == null)
            {
                return;
            }

            if (compressProgress == null)
            {
                return;
            }

            if (percent is TransferPercent)
            {
                transferProgress.Visibility = ViewStates.Visible;
                compressProgress.Visibility = ViewStates.Gone;
            }
            else
            {
                transferProgress.Visibility = ViewStates.Gone;
                compressProgress.Visibility = ViewStates.Visible;
            }

            if (percent is TransferPercent)
            {
                // The fraction is expected in 0..1 and is truncated, not rounded: 0.456f * 100 =
                // 45.6, and the cast to int gives 45.
                transferProgress.Progress = (int)(percent.GetPercent() * 100);
            }
            else
            {
                compressProgress.Progress = (int)(percent.GetPercent() * 100);
            }
        }
    }
}
