// Stand-in for Android.Support.V7.Widget.Toolbar and CardView: view groups that keep their title and look.
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace Android.Support.V7.Widget
{
    public partial class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }

        public string Title { get; set; }

        /// <summary>
        /// Empty in this stub: the colour is dropped, unlike Android's Toolbar, which recolours the
        /// title; the subtitle setter is also empty.
        /// </summary>
        public void SetTitleTextColor(Color color) { }

        public void SetSubtitleTextColor(Color color) { }

        public new partial class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            public int Gravity { get; set; }
        }
    }

    public partial class CardView : FrameLayout
    {
        public CardView(Context context) : base(context) { }

        public float Radius { get; set; }

        public float CardElevation { get; set; }

        public float MaxCardElevation { get; set; }

        public void SetContentPadding(int left, int top, int right, int bottom) => SetPadding(left, top, right, bottom);

        public void SetCardBackgroundColor(int color) { }
    }
}
