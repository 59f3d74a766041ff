/*
 * Shows a message dialog: a centred title above one full-width OK button that only closes it. The
 * constructor builds the whole view at once, so the title must be passed in then. Show then widens
 * the window to the screen width less ToPX(50), and the height follows the content.
 */
using Android.App;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using Android.Util;
using Ghost.Shared.Util;
using Ghost.Droid.Util;

namespace Ghost.Droid.Dialog.Common {

    public class NotifyDialog : AlertDialog {

        private readonly string title;

        /// <summary>
        /// No callback is taken, so callers learn nothing about when the dialog closes.
        /// </summary>
        public NotifyDialog(string title, Android.Content.Context context) : base(context) {
            this.title = title;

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

            layout.AddView(CreateOK());

            return layout;
        }

        private Button CreateOK() {
            var button = new Button(Context);
            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            button.LayoutParameters = layoutParams;
            button.SetTextColor(Color.White);
            button.SetBackgroundColor(new Color(51, 51, 51));
            button.Gravity = GravityFlags.Center;
            button.Text = "OK";

            // Tapping OK only dismisses; there is no result to report.
            button.Click += (object sender, System.EventArgs e) => {
                Dismiss();
            };

            return button;
        }

        private TextView CreateTitle() {
            var text = new TextView(Context);
            // The same ToPX(30) value pads the title above and below, with none at the sides.
            int padding = PXConvertor.GetInstance().ToPX(30);
            text.SetPadding(0, padding, 0, padding);
            text.Text = title;
            text.Gravity = GravityFlags.Center;
            text.SetTextSize(ComplexUnitType.Sp, 20);
            text.SetTextColor(new Color(51, 51, 51));

            return text;
        }

        public override void Show() {
            // The window is sized after base.Show(), so the width applies to the dialog as shown.
            // For example, if Width() returns 1080 and ToPX(50) returns 150, the dialog is 930
            // wide.
            base.Show();
            int width = ScreenResolution.GetInstance().Width() - PXConvertor.GetInstance().ToPX(50);
            Window.SetLayout(width, ViewGroup.LayoutParams.WrapContent);
        }
    }
}
