/*
 * Shows the user's newly created ID in large bold letters, with each of its first six characters
 * in its own color, plus a share button and a close button. The layout follows InviteDialog: a
 * card with the dialog background, a three-part bottom strip under it, and a close button over the
 * top-right corner in a transparent window. The share button only raises the caller's
 * shareClickEvent and leaves the dialog open, while the close button dismisses it. Show widens the
 * window to nearly the full screen width.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using Ghost.Droid.Util;
using Android.Views;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.OS;

namespace Ghost.Droid.Dialog
{
    public class UserDialog : AlertDialog 
    {
        /// <summary>
        /// Raised on every tap of the share button. It may be null.
        /// </summary>
        private readonly Action shareClickEvent;
        /// <summary>
        /// The ID to show. The color spans cover indexes 0 to 5, so it must have at least six
        /// characters.
        /// </summary>
        private readonly string user;

        public UserDialog(string user, Context context, Action shareClickEvent) : base(context)
        {
            this.user = user;
            this.shareClickEvent = shareClickEvent;
            InitView();
        }

        private void InitView()
        {
            // The root FrameLayout holds the card and the close button in the same area, with the
            // close button drawn last so it sits on top.
            var root = new FrameLayout(Context);
            root.SetPadding(0, 0, 0, 0);
            root.LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            root.SetBackgroundColor(Color.Transparent);

            var content = new LinearLayout(Context);
            content.SetPadding(0, 0, 0, 0);
            var contentLayoutParams = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            // The margin on top, left and right leaves the border where the close button, pinned
            // to the root's top-right corner, meets the card's corner.
            var contentMargin = PXConvertor.GetInstance().ToPX(26);
            contentLayoutParams.SetMargins(contentMargin, contentMargin, contentMargin, 0);
            content.LayoutParameters = contentLayoutParams;
            content.Orientation = Orientation.Vertical;

            // This call order gives the stack: colored ID, "CREATED ID!", share button, then the
            // bottom strip.
            content.AddView(CreateUserView());
            content.AddView(CreateDescription());
            content.AddView(CreateShare());
            content.AddView(CreateBottom());

            root.AddView(content);
            root.AddView(CreateClose());

            // Only the card gets the dialog background. The transparent window below lets the
            // margins show through.
            content.SetBackgroundResource(Resource.Drawable.dialog_background);
            SetView(root);
            Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
        }

        public override void Show()
        {
            base.Show();
            // The width is the screen width minus ToPX(16). It is applied after base.Show(), and
            // the height wraps the content.
            int width = ScreenResolution.GetInstance().Width() - PXConvertor.GetInstance().ToPX(16);
            Window.SetLayout(width, ViewGroup.LayoutParams.WrapContent);
        }

        private LinearLayout CreateBottom()
        {
            LinearLayout result = new LinearLayout(Context);
            // Unlike the strip in InviteDialog, this one has no top margin, so it sits right under
            // the share button.
            LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) {Gravity = GravityFlags.Bottom | GravityFlags.CenterHorizontal };
            result.LayoutParameters = layoutParams;
            result.Orientation = Orientation.Horizontal;
            result.AddView(CreateBottomLeft());
            result.AddView(CreateBottomCenter());
            result.AddView(CreateBottomRight());
            return result;
        }

        private ImageView CreateBottomLeft()
        {
            var result = new ImageView(Context);
            result.SetBackgroundResource(Resource.Drawable.dialog_bottom_left);
            LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            result.LayoutParameters = layoutParams;
            layoutParams.Gravity = GravityFlags.Left;
            layoutParams.Weight = 0;
            return result;
        }
        private ImageView CreateBottomCenter()
        {
            var result = new ImageView(Context);
            result.SetBackgroundColor(new Color(255, 255, 255));
            // The height is fixed at ToPX(17). The weight of 1 lets the white bar fill the width
            // the two corner drawables leave.
            LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, PXConvertor.GetInstance().ToPX(17));
            result.LayoutParameters = layoutParams;
            layoutParams.Gravity = GravityFlags.Bottom;
            layoutParams.Weight = 1;
            return result;
        }

        private ImageView CreateBottomRight()
        {
            var result = new ImageView(Context);
            result.SetBackgroundResource(Resource.Drawable.dialog_bottom_right);
            LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            result.LayoutParameters = layoutParams;
            layoutParams.Gravity = GravityFlags.Right;
            layoutParams.Weight = 0;
            return result;
        }

        private TextView CreateUserView()
        {
            var view = new TextView(Context);
            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            view.Gravity = GravityFlags.Center;
            layoutParams.BottomMargin = PXConvertor.GetInstance().ToPX(20);
            view.LayoutParameters = layoutParams;
            view.SetPadding(0, 0, 0, 0);
            // Each span colors one character, from i to i+1, using InviteDialog's six box colors
            // in the same order, so an ID looks the same in both dialogs.
            var spannableString = new Android.Text.SpannableString(user);
            spannableString.SetSpan(new ForegroundColorSpan(new Color(252, 192, 11)), 0, 1, SpanTypes.InclusiveExclusive);
            spannableString.SetSpan(new ForegroundColorSpan(new Color(226, 252, 11)), 1, 2, SpanTypes.InclusiveExclusive);
            spannableString.SetSpan(new ForegroundColorSpan(new Color(11, 221, 252)), 2, 3, SpanTypes.InclusiveExclusive);
            spannableString.SetSpan(new ForegroundColorSpan(new Color(246, 142, 252)), 3, 4, SpanTypes.InclusiveExclusive);
            spannableString.SetSpan(new ForegroundColorSpan(new Color(135, 255, 206)), 4, 5, SpanTypes.InclusiveExclusive);
            spannableString.SetSpan(new ForegroundColorSpan(new Color(244, 255, 182)), 5, 6, SpanTypes.InclusiveExclusive);
            // The Spannable buffer type keeps the color spans on the displayed text.
            view.SetText(spannableString, TextView.BufferType.Spannable);
            view.SetTypeface(view.Typeface, TypefaceStyle.Bold);
            // The large 65 sp size with 0.1 letter spacing makes the ID the main element of the
            // card.
            view.SetTextSize(ComplexUnitType.Sp, 65);
            view.LetterSpacing = 0.1f;
            return view;
        }

        private TextView CreateDescription()
        {
            var result = new TextView(Context) { Text = "CREATED ID!" };
            result.SetTextColor(new Color(255, 255, 255));
            result.SetTextSize(ComplexUnitType.Sp, 20);
            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            layoutParams.BottomMargin = PXConvertor.GetInstance().ToPX(18);
            result.LayoutParameters = layoutParams;
            result.SetTypeface(result.Typeface, TypefaceStyle.Bold);
            layoutParams.Gravity = GravityFlags.CenterHorizontal;
            return result;
        }

        private ImageButton CreateShare()
        {
            var view = new ImageButton(Context);
            view.Click += (sender, e) => {
                // The tap is only handed on to the caller, and the dialog stays open.
                shareClickEvent?.Invoke();
            };

            view.SetImageResource(Resource.Drawable.share_button);
            view.SetBackgroundColor(Color.Transparent);
            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            view.LayoutParameters = layoutParams;
            view.SetPadding(0, 0, 0, 0);
            layoutParams.Gravity = GravityFlags.CenterHorizontal;
            return view;
        }

        private ImageButton CreateClose()
        {
            var view = new ImageButton(Context);
            view.Click += (sender, e) => {
                Dismiss();
            };

            view.SetImageResource(Resource.Drawable.close_button);
            view.SetBackgroundColor(Color.Transparent);
            var layoutParams = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            view.LayoutParameters = layoutParams;
            view.SetPadding(0, 0, 0, 0);
            layoutParams.Gravity = GravityFlags.Top | GravityFlags.Right;
            return view;
        }


    }
}
