/*
 * Builds a text-entry panel with a close button, an edit field and a send button stacked
 * vertically, which BottomView places over its input row. Show and Hide switch the panel's
 * visibility together with the soft keyboard and the overlay view. Send hides the panel, passes
 * non-empty text to sendTextEvent and clears the field. Close only hides the panel, so typed text
 * remains for the next Show.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Ghost.Droid.Util;

namespace Ghost.Droid.Private
{
    public class PutTextView : LinearLayout
    {
        private readonly Action<String> sendTextEvent;
        /// <summary>
        /// Set by CreateEditText during InitView; Show, Hide and the send handler still null-check
        /// it.
        /// </summary>
        private EditText editText;
        private readonly View overlayView;
        public PutTextView(Context context, View overlayView, Action<String> sendTextEvent) : base(context)
        {
            this.sendTextEvent = sendTextEvent;
            this.overlayView = overlayView;
            InitView();
        }

        private void InitView()
        {
            this.AddView(CreateClose());
            this.AddView(CreateEditText());
            this.AddView(CreateSend());

            // The stack runs close, field, send from top to bottom, with each child's gravity
            // aligning close to the left and send to the right.
            this.Orientation = Orientation.Vertical;
            var layoutParameters = new FrameLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            layoutParameters.SetMargins(0, 0, 0, 0);
            LayoutParameters = layoutParameters;
            SetBackgroundColor(new Color(238, 238, 238));
        }
        /// <summary>
        /// Consumes every touch that reaches the panel itself. Taps on its empty areas therefore
        /// don't fall through to the input row beneath it in BottomView.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            return true;
        }
        private ImageButton CreateClose()
        {
            var imageButton = new ImageButton(Context);
            imageButton.SetImageResource(Resource.Drawable.close);
            imageButton.SetBackgroundColor(Android.Graphics.Color.Transparent);
            var layout = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent)
            {
                Gravity = GravityFlags.Left
            };
            var leftMargin = PXConvertor.GetInstance().ToPX(14);
            layout.SetMargins(leftMargin, 0, 0, 0);
            imageButton.LayoutParameters = layout;

            imageButton.Click += (e, m) =>
            {
                // Only hides the panel; the field keeps its text.
                Hide();
            };
            return imageButton;
        }
        private ImageButton CreateSend()
        {
            var imageButton = new ImageButton(Context);
            var paddingTopBottom = PXConvertor.GetInstance().ToPX(7);
            imageButton.SetPadding(0, paddingTopBottom, 0, paddingTopBottom);
            imageButton.SetImageResource(Resource.Drawable.sendMessage);
            imageButton.SetBackgroundColor(Android.Graphics.Color.Transparent);
            var layout = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent)
            {
                Gravity = GravityFlags.Right
            };
            var rightMargin = PXConvertor.GetInstance().ToPX(14);
            layout.SetMargins(0, 0, rightMargin, 0);
            imageButton.LayoutParameters = layout;

            imageButton.Click += (e, m) =>
            {
                // Hides first, so the panel closes on every send tap, even when the field is
                // empty.
                Hide();
                if (editText != null)
                {
                    // Only Length is checked, so whitespace-only text is still sent.
                    if (editText.Text.Length > 0)
                    {
                        sendTextEvent?.Invoke(editText.Text);
                    }
                    // Cleared whether or not anything was sent, so the next Show starts empty.
                    editText.Text = "";
                }
            };
            return imageButton;
        }
        private EditText CreateEditText()
        {
            editText = new EditText(Context);
            editText.Hint = "Type in text";
            int paddingLeft_right = PXConvertor.GetInstance().ToPX(6);
            // Adds ToPX(6) to the field's existing left and right padding rather than replacing
            // it.
            editText.SetPadding(editText.PaddingLeft + paddingLeft_right, editText.PaddingTop, editText.PaddingRight + paddingLeft_right, editText.PaddingBottom);
            editText.SetBackgroundColor(Color.White);
            editText.SetHintTextColor(new Android.Graphics.Color(153, 153, 153));
            editText.SetTextSize(Android.Util.ComplexUnitType.Sp, 19.0f);
            editText.SetTextColor(new Android.Graphics.Color(51, 51, 51));
            var layoutParams = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            var marginLeftRight = PXConvertor.GetInstance().ToPX(14);
            layoutParams.SetMargins(marginLeftRight, 0, marginLeftRight, 0);
            editText.LayoutParameters = layoutParams;
            editText.SetBackgroundResource(Resource.Drawable.edit_text_bottom_border);
            // Caps the field's growth at eight lines: with a LineHeight of 50 px, it stops at 400
            // px tall.
            editText.SetMaxHeight(editText.LineHeight * 8);

            return editText;
        }
        public void Show()
        {
            Visibility = ViewStates.Visible;
            if (editText != null)
            {
                // Focus comes first so the keyboard shown next targets this field.
                editText.RequestFocus();
                Context.GetSystemService(Context.InputMethodService).JavaCast<InputMethodManager>().ShowSoftInput(editText, ShowFlags.Implicit);
            }
            if (overlayView != null)
            {
                // The overlay is shown together with the panel.
                overlayView.Visibility = ViewStates.Visible;
            }
        }
        public void Hide()
        {
            Visibility = ViewStates.Gone;
            if (editText != null)
            {
                // Uses the field's window token to close the keyboard for the window holding this
                // panel.
                Context.GetSystemService(Context.InputMethodService).JavaCast<InputMethodManager>().HideSoftInputFromWindow(editText.WindowToken, HideSoftInputFlags.None);
            }
            if (overlayView != null)
            {
                overlayView.Visibility = ViewStates.Gone;
            }
        }
        /// <summary>
        /// Only Visible counts; Invisible and Gone both give false.
        /// </summary>
        public bool IsShow()
        {
            if (Visibility == ViewStates.Visible)
            {
                return true;
            }
            return false;
        }
    }
}
