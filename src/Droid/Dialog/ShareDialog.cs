/*
 * Builds a dialog showing a caption, the user's ID in large bold yellow, and a share button. A tap
 * on the button sends the ID as plain text through an app chooser and then dismisses the dialog.
 * The content is built in the constructor, and the window width is set each time the dialog is
 * shown.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using Ghost.Droid.Util;

namespace Ghost.Droid.Dialog
{
    /// <summary>
    /// Shows the new ID and hands it as text to an app the user picks from a chooser.
    /// </summary>
    public class ShareDialog : AlertDialog
    {
        private readonly string user;

        public ShareDialog(string user, Context context) : base(context)
        {
            this.user = user;
            InitView();
        }

        private void InitView()
        {
            var content = new LinearLayout(Context)
            {
                Orientation = Orientation.Vertical
            };
            int padding = PXConvertor.GetInstance().ToPX(26);
            content.SetPadding(padding, padding, padding, padding);
            content.SetBackgroundResource(Resource.Drawable.dialog_background);

            content.AddView(CreateDescription());
            content.AddView(CreateUserView());
            content.AddView(CreateShare());

            SetView(content);
            // The transparent window background stops the default dialog frame from drawing around
            // the content's own background.
            Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
        }

        public override void Show()
        {
            base.Show();
            // SetLayout is applied after base.Show because Android only honours a dialog window's
            // size once it is shown. The width is the screen minus 16 converted units; for
            // example, if ToPX(16) gives 48 on a 1080-pixel screen, the dialog is 1032 pixels
            // wide.
            int width = ScreenResolution.GetInstance().Width() - PXConvertor.GetInstance().ToPX(16);
            Window.SetLayout(width, ViewGroup.LayoutParams.WrapContent);
        }

        private TextView CreateDescription()
        {
            var view = new TextView(Context) { Text = "Share your ID with your friends" };
            view.SetTextColor(Color.White);
            view.SetTextSize(ComplexUnitType.Sp, 20);
            view.Gravity = GravityFlags.Center;
            return view;
        }

        private TextView CreateUserView()
        {
            var view = new TextView(Context) { Text = user };
            view.SetTextColor(new Color(252, 192, 11));
            view.SetTextSize(ComplexUnitType.Sp, 40);
            view.SetTypeface(view.Typeface, TypefaceStyle.Bold);
            view.Gravity = GravityFlags.Center;
            return view;
        }

        private ImageButton CreateShare()
        {
            var view = new ImageButton(Context);
            view.SetImageResource(Resource.Drawable.share_button);
            view.SetBackgroundColor(Color.Transparent);
            view.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            // Each tap both opens the chooser and closes the dialog, whether or not the user then
            // picks an app.
            view.Click += (sender, e) => {
                Share();
                Dismiss();
            };
            return view;
        }

        private void Share()
        {
            // ACTION_SEND with text/plain offers the ID to any app that accepts shared text.
            // Wrapping the intent in CreateChooser shows the picker, titled Share your ID, every
            // time instead of using a saved default.
            var intent = new Intent(Intent.ActionSend);
            intent.SetType("text/plain");
            intent.PutExtra(Intent.ExtraText, "Add me by my ID : " + user);
            Context.StartActivity(Intent.CreateChooser(intent, "Share your ID"));
        }
    }
}
