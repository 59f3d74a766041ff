/*
 * Shows a small dialog for editing a friend's profile name, filled in with the current name, and
 * hands the edited text to the caller's callback when OK is pressed. The title, a single-line
 * field and the OK button are stacked vertically. An empty field is refused with a toast and the
 * dialog stays open. Any other text, capped at 64 characters while typing, is passed to
 * modifyClickEvent and then the dialog closes.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Ghost.Droid.Util;

namespace Ghost.Droid.Dialog
{
    public class ProfileDialog : AlertDialog
    {
        private EditText editView;
        private readonly string profile;
        /// <summary>
        /// Receives the new name. If it is null, OK just closes the dialog.
        /// </summary>
        private readonly Action<string> modifyClickEvent;

        public ProfileDialog(Context context, string profile, Action<string> modifyClickEvent) : base(context)
        {
            this.profile = profile;
            this.modifyClickEvent = modifyClickEvent;
            InitView();
            Window.SetSoftInputMode(SoftInput.StateVisible);
        }

        private void InitView()
        {
            LinearLayout content = new LinearLayout(Context);
            content.Orientation = Orientation.Vertical;
            content.AddView(CreateTitle());
            content.AddView(CreateEdit());
            content.AddView(CreateModify());
            SetView(content);
            // The resource is set as the whole window's background, not on the content layout.
            Window.SetBackgroundDrawableResource(Resource.Drawable.profile_dialog_background);
        }

        private TextView CreateTitle()
        {
            var view = new TextView(Context);
            var padding = PXConvertor.GetInstance().ToPX(30);
            var paddingBottom = PXConvertor.GetInstance().ToPX(20);
            view.SetPadding(0, padding, 0, paddingBottom);
            view.Text = "Type in friend's profile";
            view.Gravity = GravityFlags.Center;
            view.SetTextSize(ComplexUnitType.Sp, 20);
            view.SetTextColor(new Color(51, 51, 51));
            return view;
        }

        private EditText CreateEdit()
        {
            editView = new EditText(Context);

            // profile must not be null, since its Length is read below to place the cursor.
            editView.Text = profile;
            editView.SetTextColor(new Color(51, 51, 51));
            editView.SetSingleLine();
            editView.SetTextSize(ComplexUnitType.Sp, 24);
            // Puts the cursor at the end of the current name.
            editView.SetSelection(profile.Length);
            LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            var margin = PXConvertor.GetInstance().ToPX(15);
            layoutParams.SetMargins(margin, 0, margin, margin);
            editView.LayoutParameters = layoutParams;
            // Caps typed or pasted text at 64 characters. The filled-in name is set before this
            // filter is added.
            editView.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(64) });

            return editView;
        }

        private Button CreateModify()
        {
            Button view = new Button(Context);
            LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            view.LayoutParameters = layoutParams;
            view.SetTextColor(Color.White);
            view.SetBackgroundColor(new Color(51, 51, 51));
            view.Gravity = GravityFlags.Center;
            view.Text = "OK";
            view.Click += (sender, e) => {
                if(editView != null)
                {
                    // Only empty text is refused, so a name made of spaces still passes.
                    if(editView.Text.Length == 0)
                    {
                        Toast.MakeText(Context, "Profile too short", ToastLength.Short).Show();
                        return;
                    }

                    // The text is passed as typed, without trimming, before the dialog is
                    // dismissed.
                    modifyClickEvent?.Invoke(editView.Text);
                }

                Dismiss();
            };

            return view;
        }
    }
}
