/*
 * Adds a toolbar icon whose popup menu toggles a per-peer auto-remove setting kept by
 * RemoverSaver. Each click builds a fresh one-item PopupMenu, with the label read from the stored
 * value at that moment. Choosing the item flips the stored value and reports the new value through
 * toggleEvent.
 */
using Android.Content;
using Android.Widget;
using System;

using Ghost.Droid.Util;
using Android.Views;
using Android.Support.V7.Widget;
using Android.Support.V7.App;
using Android.Graphics;

namespace Ghost.Droid.Private
{
    public class OverflowView : ImageView
    {
        private readonly Action<bool> toggleEvent;
        private readonly string peerID;

        public OverflowView(Context context, string peerID, Action<bool> toggleEvent) : base(context)
        {
            this.peerID = peerID;
            this.toggleEvent = toggleEvent;
            InitView();
        }
        private void InitView()
        {
            this.Click += (s, e) =>
            {
                Android.Widget.PopupMenu menu = new Android.Widget.PopupMenu(new ContextThemeWrapper(Context, Resource.Style.TransparentPopupMenu), this);

                // The label names the action, not the state: a stored true, which is also the
                // default when nothing is saved, gives "Auto-remove off".
                string titleString = (new RemoverSaver(Context, peerID).GetValue()) ? "Auto-remove off" : "Auto-remove on";


                menu.Menu.Add(0, 0, 0, titleString).SetTitle(titleString);

                menu.SetOnMenuItemClickListener(new MenuItemClick((id) =>
                {
                    // The value is read again at selection time, so the flip is based on the
                    // current setting, not the one read for the label.
                    if (new RemoverSaver(Context, peerID).GetValue() == false)
                    {
                        new RemoverSaver(Context, peerID).Enable();

                        toggleEvent?.Invoke(true);
                    }
                    else
                    {
                        new RemoverSaver(Context, peerID).Disable();

                        toggleEvent?.Invoke(false);
                    }
                }));

                menu.Show();
            };
            this.SetImageResource(Resource.Drawable.more);
            this.SetBackgroundColor(Android.Graphics.Color.Transparent);
            // Support Toolbar params with end gravity and a right margin from ToPX(8); they only
            // take effect inside that Toolbar.
            var layoutParams = new Android.Support.V7.Widget.Toolbar.LayoutParams(WindowManagerLayoutParams.WrapContent, WindowManagerLayoutParams.WrapContent)
            {
                Gravity = (int)(GravityFlags.End),
                RightMargin = PXConvertor.GetInstance().ToPX(8)
            };
            LayoutParameters = layoutParams;
        }
    }
}
