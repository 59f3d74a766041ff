/*
 * Shows a dialog where the user types a six-character peer ID and, once all six are in, sends that
 * peer an invitation. An invisible EditText takes the keystrokes while six colored boxes laid over
 * it show the characters, one per box. A text watcher copies the text into the boxes after every
 * change and calls Invite when the length reaches six. Invite asks LoggedBroker whether the ID
 * exists, then turns away the user's own ID and peers the broker already holds, and only otherwise
 * calls InviteSyn and closes the dialog. Clearing the field after a rejected ID blanks the boxes
 * through the same watcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Ghost.Droid.Util;

namespace Ghost.Droid.Dialog
{
    public class InviteDialog : AlertDialog
    {
        /// <summary>
        /// The hidden field that holds the typed ID. It is set in CreateEditView and read by the
        /// watcher and by the error paths.
        /// </summary>
        private EditText editView;
        /// <summary>
        /// The six display boxes in left-to-right order. Box i shows character i of editView.Text,
        /// so the list order must match the order the boxes are added to their row.
        /// </summary>
        private List<TextView> textViewList = new List<TextView>();

        public InviteDialog(Context context) : base(context)
        {
            InitView();
            // StateVisible asks for the soft keyboard to open with the dialog, because the input
            // field itself has transparent text and no cursor to show.
            Window.SetSoftInputMode(SoftInput.StateVisible);
        }

        private void InitView()
        {
            // The root FrameLayout stacks the card and the close button in the same area.
            var root = new FrameLayout(Context) { LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) };
            root.SetBackgroundColor(Color.Transparent);

            var content = new LinearLayout(Context);
            var contentLayoutParams = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            // The margin on top, left and right leaves a border around the card, so the close
            // button, placed at the root's top-right corner, lands at the card's corner.
            var contentMargin = PXConvertor.GetInstance().ToPX(26);
            contentLayoutParams.SetMargins(contentMargin, contentMargin, contentMargin, 0);
            content.LayoutParameters = contentLayoutParams;
            content.Orientation = Orientation.Vertical;

            // This call order gives the vertical stack: description, then the input row, then the
            // bottom strip.
            content.AddView(CreateDescription());
            content.AddView(CreatePeer());
            content.AddView(CreateBottom());

            root.AddView(content);
            // The close button is added after the content, so it is drawn above it.
            root.AddView(CreateClose());

            // Only the card gets the dialog background. The window is made transparent so that
            // just the card and the close button show.
            content.SetBackgroundResource(Resource.Drawable.dialog_background);
            SetView(root);
            Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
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

        private FrameLayout CreatePeer()
        {
            FrameLayout result = new FrameLayout(Context);
            // The EditText is added first and the box row second, so the boxes are drawn on top of
            // the field.
            result.AddView(CreateEditView());
            result.AddView(CreateTextListView());
            return result;
        }

        private TextView CreateDescription()
        {
            var result = new TextView(Context) { Text = "Type in your friend's ID to connect"};
            result.SetTextColor(new Color(255, 255, 255));
            result.SetTextSize(ComplexUnitType.Sp, 20);
            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            layoutParams.BottomMargin = PXConvertor.GetInstance().ToPX(18);
            result.LayoutParameters = layoutParams;
            result.SetTypeface(result.Typeface, TypefaceStyle.Bold);
            layoutParams.Gravity = GravityFlags.CenterHorizontal;
            return result;
        }

        public override void Show()
        {
            base.Show();
            // The width is the screen width minus ToPX(16). It is applied after base.Show(), and
            // the height stays wrap-content.
            int width = ScreenResolution.GetInstance().Width() - PXConvertor.GetInstance().ToPX(16);
            Window.SetLayout(width, ViewGroup.LayoutParams.WrapContent);
        }

        /// <summary>
        /// Builds one fixed-size box, ToPX(34) square, with a transparent fill, a border in the
        /// given color and text in the same color. The top and left margins of ToPX(6) space the
        /// boxes apart.
        /// </summary>
        private TextView CreateTextView(Color color)
        {
            TextView result = new TextView(Context);
            result.SetTextSize(ComplexUnitType.Sp, 25);
            result.SetTextColor(color);
            var layoutParams = new LinearLayout.LayoutParams(PXConvertor.GetInstance().ToPX(34), PXConvertor.GetInstance().ToPX(34));
            int margin = PXConvertor.GetInstance().ToPX(6);
            layoutParams.SetMargins(margin, margin, 0, 0);
            result.Gravity = GravityFlags.Center;
            result.LayoutParameters = layoutParams;

            var drawable = new GradientDrawable();
            drawable.SetColor((int)Color.Transparent);
            drawable.SetStroke(PXConvertor.GetInstance().ToPX(2), color);
            result.Background = drawable;
            return result;
        }

        private LinearLayout CreateBottom()
        {
            LinearLayout result = new LinearLayout(Context);
            LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            layoutParams.SetMargins(0, PXConvertor.GetInstance().ToPX(20), 0, 0);
            // The strip has a white middle bar between two corner drawables, forming the bottom
            // edge of the card.
            layoutParams.Gravity = GravityFlags.Bottom | GravityFlags.CenterHorizontal;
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
            LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, PXConvertor.GetInstance().ToPX(17));
            result.LayoutParameters = layoutParams;
            layoutParams.Gravity = GravityFlags.Bottom;
            // The weight of 1 lets the middle bar take all the width the two weight-0 corner
            // pieces leave. Its height is fixed at ToPX(17).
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

        private LinearLayout CreateTextListView()
        {
            var view = new LinearLayout(Context);
            view.Orientation = Orientation.Horizontal;
            view.SetGravity(GravityFlags.CenterHorizontal);

            // Six colors, one per box. The same six appear in the same order in UserDialog's ID
            // display.
            var colorBox = new Color[] {
                new Color(252, 192, 11),
                new Color(226, 252, 11),
                new Color(11, 221, 252),
                new Color(246, 142, 252),
                new Color(135, 255, 206),
                new Color(244, 255, 182),
            };

            // The count of 6 matches the six colors and the length filter of 6 on the input field.
            for(int index = 0; index < 6; ++index)
            {
                var textView = CreateTextView(colorBox[index]);
                view.AddView(textView);
                textViewList.Add(textView);
            }
            return view;
        }

        private EditText CreateEditView()
        {
            editView = new EditText(Context);
            editView.SetCursorVisible(false);
            editView.SetBackgroundColor(Color.Transparent);
            editView.SetBackgroundResource((int)Color.Transparent);
            editView.SetTextColor(Color.Transparent);
            // Filters run in order. The length filter caps the text at six characters, which keeps
            // every index the watcher uses inside textViewList. InputFilter then rejects any
            // insertion that holds a disallowed character and shows the toast.
            editView.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(6), new InputFilter(() => {
                    Toast.MakeText(Context, "Invalid code", ToastLength.Short).Show();
                }) });
            
            // This turns off keyboard suggestions while the ID is being typed.
            editView.InputType = InputTypes.TextFlagNoSuggestions;
            // Runs after every change. All boxes are blanked first and then refilled from the
            // current text in upper case. For example, "ab3" shows A, B and 3 in the first three
            // boxes and leaves three empty. Blanking first is what clears the boxes after a
            // deletion.
            editView.AddTextChangedListener(new ChangedListener(() => {
                foreach(var it in textViewList)
                {
                    it.Text = string.Empty;
                }

                for(int index = 0; index < editView.Text.Length; ++index)
                {
                    textViewList[index].Text = editView.Text[index].ToString().ToUpper();
                }

                // At exactly six characters, for example "abc123", Invite gets "ABC123".
                if(editView.Text.Length == 6)
                {
                    Invite(editView.Text.ToUpper());
                }
            }));
            return editView;
        }

        private void WrongPeer()
        {
            Toast.MakeText(Context, "The ID is not exist", ToastLength.Short).Show();
            if (editView != null)
            {
                // Emptying the field fires the watcher again, which blanks every box. With length
                // zero, no new Invite starts.
                editView.Text = string.Empty;
            }
        }

        private void ErrorOnContained(string peer)
        {
            // Picks the message for an ID that IsContain accepted, checking the user's own ID
            // first.
            if(new UserSaver(Context).GetUser() == peer)
            {
                Toast.MakeText(Context, "Cannot add your own ID", ToastLength.Short).Show();
                if (editView != null)
                {
                    editView.Text = string.Empty;
                }
                return;
            }
            
            var peerBroker = Shared.Core.PeerBrokerManager.GetInstance().Get();

            if(peerBroker == null)
            {
                return;
            }

            // Looks up the broker's entry for the peer, whose Profile appears in the toast. With
            // no broker or no entry, the method returns without a toast and leaves the text in
            // place.
            var result = peerBroker.Find(peer);

            if(result == null)
            {
                return;
            }

            Toast.MakeText(Context, "ID already exists : " + result.Profile, ToastLength.Short).Show();
            if (editView != null)
            {
                editView.Text = string.Empty;
            }
        }

        /// <summary>
        /// contained은 자기자신도 포함함.
        /// </summary>
        private bool IsContain(string peer)
        {
            // This compares with the stored user ID exactly as given. Invite passes the
            // upper-cased text.
            if(new UserSaver(Context).GetUser() == peer)
            {
                return true;
            }

            var broker = Shared.Core.PeerBrokerManager.GetInstance().Get();

            if(broker == null)
            {
                // With no broker, only the own-ID check above can report a match.
                return false;
            }
           
            return broker.IsContain(peer);
        }

        private void InviteCore(string peer)
        {
            // With no broker, no invitation is sent, yet Invite still dismisses the dialog
            // afterwards.
            var broker = Shared.Core.PeerBrokerManager.GetInstance().Get();

            if(broker == null)
            {
                return;
            }

            // The invitation carries the profile produced by AutoProfile.
            broker.InviteSyn(peer, new Shared.Util.AutoProfile().Profile());
        }

        private void Invite(string peer)
        {
            var logged = new Shared.Core.LoggedBroker();
            // Read takes two callbacks: the first gets the lookup data, the second an error code.
            // Null or empty data means the ID is unknown.
            logged.Read(peer, (data) => {
                if(data == null)
                {
                    WrongPeer();
                    return;
                }

                if(data == string.Empty)
                {
                    WrongPeer();
                    return;
                }

                // Only an ID that exists and is neither the user's own nor already held by the
                // broker reaches InviteCore.
                if(IsContain(peer))
                {
                    ErrorOnContained(peer);
                    return;
                }

                InviteCore(peer);

                Dismiss();
            }, (code) => {
                // On an error code the code is shown in a toast and the dialog closes, so the user
                // must reopen it to retry.
                Toast.MakeText(Context, "Critical error : " + code.ToString(), ToastLength.Short).Show();
                Dismiss();
            });
        }

        private Button CreateCloseButton()
        {
            var result = new Button(Context) { Text = "Close" };
            result.Click += (sender, e) => {
                Dismiss();
            };

            return result;
        }

        #region RelayPattern
        private class InputFilter : Java.Lang.Object, IInputFilter 
        {
            private readonly Action invalidCharEvent;

            public InputFilter(Action invalidCharEvent) : base()
            {
                this.invalidCharEvent = invalidCharEvent;
            }

            public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
            {
                // An empty source comes from a deletion. Returning null keeps that change as it
                // is.
                if(source.Length() == 0)
                {
                    return null;
                }

                // The allowed set comes from UserCreator.AvailableChar.
                var allowedChars = Shared.Util.UserCreator.AvailableChar();
                // Every character of the source is checked, so a pasted string is accepted only
                // when all of it is allowed.
                var inserted = source.ToString().Substring(start, end - start);

                // Returning null accepts the insertion unchanged.
                if(inserted.All(c => allowedChars.IndexOf(c) >= 0))
                {
                    return null;
                }

                // Returning an empty string drops the whole insertion, so a paste with one bad
                // character adds nothing.
                invalidCharEvent?.Invoke();
                return new Java.Lang.String("");
            }
        }

        private class ChangedListener : Java.Lang.Object, ITextWatcher
        {
            private readonly Action updateEvent;

            public ChangedListener(Action updateEvent) : base()
            {
                this.updateEvent = updateEvent;
            }

            public void AfterTextChanged(IEditable s)
            {
                // Only AfterTextChanged is used, so the boxes are refreshed from the field's final
                // text. The other two callbacks are left empty.
                updateEvent?.Invoke();
            }

            public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
            {
            }

            public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
            {
            }
        }
        #endregion
    }
}
