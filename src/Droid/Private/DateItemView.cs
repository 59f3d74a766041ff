/*
 * Builds one horizontal row of three children: a line, the date label, and a second line. Margins
 * and sizes go through PXConvertor from dp to pixels. Both lines have weight 1 and the label has
 * weight 0, so the label keeps the width its text needs and the lines share the rest equally.
 * Update only replaces the label text.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Orientation = Android.Widget.Orientation;
using Ghost.Droid.Util;

namespace Ghost.Droid.Private
{
    /// <summary>
    /// Date separator: a centred label with a 1 dp grey line on each side.
    /// </summary>
    public class DateItemView : LinearLayout
    {
        private ImageView leftLineView;
        private TextView dateView;
        private ImageView rightLineView;

        public DateItemView(Context context) : base(context)
        {
            InitView();
        }
        private void InitView()
        {
            Orientation = Orientation.Horizontal;
            SetGravity(GravityFlags.CenterVertical);
            LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
            {
                LeftMargin = PXConvertor.GetInstance().ToPX(12),
                RightMargin = PXConvertor.GetInstance().ToPX(12),
                TopMargin = PXConvertor.GetInstance().ToPX(6),
                BottomMargin = PXConvertor.GetInstance().ToPX(6),
            };

            // Width MatchParent with weight 1 makes the two lines split whatever width the label
            // leaves. The 7 dp margin keeps a gap beside the text.
            LayoutParams leftLayoutParams = new LayoutParams(ViewGroup.LayoutParams.MatchParent, PXConvertor.GetInstance().ToPX(1))
            {
                RightMargin = PXConvertor.GetInstance().ToPX(7),
                Weight = 1,
            };
            AddView(CreateLeftLine(), leftLayoutParams);

            // WrapContent with weight 0 lets the label take only its text width, so the lines grow
            // or shrink around it.
            LayoutParams textLayoutParams = new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            {
                Weight = 0,
            };
            AddView(CreateDate(), textLayoutParams);

            LayoutParams rightLayoutParams = new LayoutParams(ViewGroup.LayoutParams.MatchParent, PXConvertor.GetInstance().ToPX(1))
            {
                LeftMargin = PXConvertor.GetInstance().ToPX(7),
                Weight = 1,
            };
            AddView(CreateRightLine(), rightLayoutParams);
        }
        /// <summary>
        /// Returns early if the label was not created. A null date would throw at ToText.
        /// </summary>
        public void Update(Date date)
        {
            if (dateView == null)
            {
                return;
            }
            dateView.Text = date.ToText();
        }
        private ImageView CreateLeftLine()
        {
            leftLineView = new ImageView(Context);
            // A plain background colour with no image fills the whole view, and the 1 dp height
            // from the layout params makes it a thin light-grey strip.
            leftLineView.SetBackgroundColor(new Android.Graphics.Color(221, 221, 221));

            return leftLineView;
        }
        private ImageView CreateRightLine()
        {
            rightLineView = new ImageView(Context);
            rightLineView.SetBackgroundColor(new Android.Graphics.Color(221, 221, 221));

            return rightLineView;
        }
        private TextView CreateDate()
        {
            dateView = new TextView(Context);
            // Medium grey (153,153,153) keeps the text darker than the lines at 221.
            dateView.SetTextColor(new Android.Graphics.Color(153, 153, 153));

            return dateView;
        }
    }
}
