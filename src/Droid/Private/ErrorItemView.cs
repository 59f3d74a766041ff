/*
 * Builds a full-width row with 12 dp side margins and 6 dp vertical margins. The row centres a
 * rounded light-blue card holding one fixed amber label. The card's padding is converted from dp,
 * but its radius and elevations are set in raw units.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Ghost.Droid.Util;
using Ghost.Shared.Core;

namespace Ghost.Droid.Private
{
    public class ErrorItemView : LinearLayout
    {
        public ErrorItemView(Context context) : base(context)
        {
            InitView();
        }
        private void InitView()
        {
            Orientation = Orientation.Horizontal;
            SetGravity(GravityFlags.Center);
            LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
            {
                LeftMargin = PXConvertor.GetInstance().ToPX(12),
                RightMargin = PXConvertor.GetInstance().ToPX(12),
                TopMargin = PXConvertor.GetInstance().ToPX(6),
                BottomMargin = PXConvertor.GetInstance().ToPX(6),
            };

            this.AddView(CreateCard());
        }

        public void Update(Shared.Core.Error error)
        {
        }

        private Android.Support.V7.Widget.CardView CreateCard()
        {
            // CardView takes Radius in pixels, so 9 is not scaled by screen density, unlike the
            // padding below.
            Android.Support.V7.Widget.CardView cardView = new Android.Support.V7.Widget.CardView(Context)
            {
                Radius = 9
            };

            int padding = PXConvertor.GetInstance().ToPX(10);
            // Keeps the label 10 dp from every edge of the card.
            cardView.SetContentPadding(padding, padding, padding, padding);

            cardView.SetCardBackgroundColor(Android.Graphics.Color.LightBlue);
            cardView.MaxCardElevation = 15;
            cardView.CardElevation = 9;

            cardView.AddView(CreateTextView());

            return cardView;
        }

        private TextView CreateTextView()
        {
            TextView textView = new TextView(Context);
            // Sp units make the 19-point size follow the user's font-scale setting.
            textView.SetTextSize(Android.Util.ComplexUnitType.Sp, 19);
            textView.SetTextColor(new Color(252, 192, 11));
            textView.Text = "Message error";

            return textView;
        }
    }
}
