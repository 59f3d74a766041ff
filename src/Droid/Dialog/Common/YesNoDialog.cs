/*
 * Asks a yes-or-no question: a centred title above two equal buttons, Yes and No, side by side.
 * Each button reports its SelectType to the callback given to the constructor and then dismisses
 * the dialog, so the callback runs while the dialog is still showing. Show widens the window to
 * the screen width less ToPX(50).
 */
using Android.App;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using Android.Util;

using Ghost.Droid.Util;
using Ghost.Shared.Util;

namespace Ghost.Droid.Dialog.Common {

    public class YesNoDialog : AlertDialog {

        public enum SelectType {
            Yes,
            No,
        }

        private readonly string title;
        /// <summary>
        /// May be null, and the buttons then only close the dialog. Closing it by any route other
        /// than the two buttons calls nothing, so neither choice is reported.
        /// </summary>
        private readonly System.Action<SelectType> selectEvent;

        public YesNoDialog(string title, Android.Content.Context context, System.Action<SelectType> selectEvent) : base(context) {
            this.title = title;
            this.selectEvent = selectEvent;

            InitView();
        }

        private void InitView() {
            var layout = new LinearLayout(Context);
            layout.Orientation = Orientation.Vertical;
            layout.SetPadding(0, 0, 0, 0);

            layout.AddView(CreateTitle());
            layout.AddView(CreateBody());

            SetView(layout);
            Window.SetBackgroundDrawableResource(Resource.Drawable.dialog_background);
        }

        private LinearLayout CreateBody() {
            var layout = new LinearLayout(Context);
            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            layout.LayoutParameters = layoutParams;
            layout.Orientation = Orientation.Horizontal;

            // Yes is added first, so it sits on the left.
            layout.AddView(CreateYes());
            layout.AddView(CreateNo());

            return layout;
        }

        private Button CreateYes() {
            var button = new Button(Context);
            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            // Both buttons have weight 1 and the same width spec, so they split the row evenly.
            layoutParams.Weight = 1;
            // This margin is on Yes alone and leaves a thin gap between the two buttons.
            layoutParams.RightMargin = PXConvertor.GetInstance().ToPX(1);
            button.LayoutParameters = layoutParams;
            button.SetTextColor(Color.White);
            button.SetBackgroundColor(new Color(51, 51, 51));
            button.Gravity = GravityFlags.Center;
            button.Text = "Yes";

            button.Click += (object sender, System.EventArgs e) => {
                // The choice is reported before Dismiss, so a callback that throws leaves the
                // dialog open.
                selectEvent?.Invoke(SelectType.Yes);
                Dismiss();
            };

            return button;
        }

        private Button CreateNo() {
            var button = new Button(Context);
            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            layoutParams.Weight = 1;
            button.LayoutParameters = layoutParams;
            button.SetTextColor(Color.White);
            button.SetBackgroundColor(new Color(51, 51, 51));
            button.Gravity = GravityFlags.Center;
            button.Text = "No";

            button.Click += (object sender, System.EventArgs e) => {
                // Same order as Yes: report No, then dismiss.
                selectEvent?.Invoke(SelectType.No);
                Dismiss();
            };

            return button;
        }

        private TextView CreateTitle() {
            var text = new TextView(Context);
            // ToPX(30) pads the title above and below only.
            int padding = PXConvertor.GetInstance().ToPX(30);
            text.SetPadding(0, padding, 0, padding);
            text.Text = title;
            text.Gravity = GravityFlags.Center;
            text.SetTextSize(ComplexUnitType.Sp, 20);
            text.SetTextColor(new Color(51, 51, 51));

            return text;
        }

        public override void Show() {
            // The width is set after base.Show() so it applies to the shown window; the height
            // still wraps the title and buttons.
            base.Show();
            int width = ScreenResolution.GetInstance().Width() - PXConvertor.GetInstance().ToPX(50);
            Window.SetLayout(width, ViewGroup.LayoutParams.WrapContent);
        }
    }
}
