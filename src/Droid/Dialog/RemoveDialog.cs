/*
 * Asks where to remove a Row from and offers up to three choices. My side is always offered,
 * Friend's side when IsDeletablePeer holds, and Both sides when it holds and the row is not Alone.
 * Each choice runs its own callback and then dismisses, except Friend's side on an Alone row,
 * which only shows an "Already removed" toast before dismissing. Show widens the window to the
 * screen width less ToPX(50).
 */
using Android.App;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using Android.Util;

using Ghost.Shared.Util;

using Ghost.Shared.Core;
using System.Collections.Generic;
using Ghost.Droid.Util;

namespace Ghost.Droid.Dialog {

    public class RemoveDialog : AlertDialog {

        /// <summary>
        /// Any of the three callbacks may be null; its item then only closes the dialog.
        /// </summary>
        private readonly System.Action mineClickEvent;
        private readonly System.Action peerClickEvent;
        private readonly System.Action bothClickEvent;
        private readonly Row row;

        public RemoveDialog(Android.Content.Context context, Row row, System.Action mineClickEvent, System.Action peerClickEvent, System.Action bothClickEvent) : base(context) {
            this.row = row;
            this.mineClickEvent = mineClickEvent;
            this.peerClickEvent = peerClickEvent;
            this.bothClickEvent = bothClickEvent;

            InitView();
        }

        /// <summary>
        /// The friend's side is offered only for outbound rows whose state is at or beyond
        /// Seen. This relies on the enum's order.
        /// </summary>
        bool IsDeletablePeer() {
            if (row.State < Row.StateEnum.Seen) {
                return false;
            }

            if (row.Flow == Row.FlowEnum.OutBound) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only for an outbound row in state Alone; an inbound row in that state counts as not
        /// Alone.
        /// </summary>
        private bool IsAlone() {
            if (row.Flow == Row.FlowEnum.OutBound && row.State == Row.StateEnum.Alone) {
                return true;
            }

            return false;
        }

        private void InitView() {
            var layout = new LinearLayout(Context);
            layout.Orientation = Orientation.Vertical;

            layout.AddView(CreateTitle());
            layout.AddView(CreateRecycler());

            SetView(layout);
            Window.SetBackgroundDrawableResource(Resource.Drawable.dialog_background);
        }

        private TextView CreateTitle() {
            var text = new TextView(Context);
            int padding = PXConvertor.GetInstance().ToPX(15);
            text.SetPadding(0, padding, 0, padding);
            text.Text = "Remove from where?";
            text.Gravity = GravityFlags.Center;
            text.SetTextSize(ComplexUnitType.Sp, 25);
            text.SetTextColor(new Color(51, 51, 51));
            text.SetTypeface(text.Typeface, TypefaceStyle.Bold);

            return text;
        }

        public override void Show() {
            base.Show();
            int width = ScreenResolution.GetInstance().Width() - PXConvertor.GetInstance().ToPX(50);
            Window.SetLayout(width, ViewGroup.LayoutParams.WrapContent);
        }

        private Android.Support.V7.Widget.RecyclerView CreateRecycler() {
            var recycler = new Android.Support.V7.Widget.RecyclerView(Context);
            recycler.SetAdapter(new DialogAdapter(CreateItemList()));
            // Without the layout manager the RecyclerView would show no items.
            recycler.SetLayoutManager(new Android.Support.V7.Widget.LinearLayoutManager(Context));
            return recycler;
        }

        List<DialogItem> CreateItemList() {
            List<DialogItem> items = new List<DialogItem>();
            // My side is offered for every row, whatever its flow or state.
            items.Add(new DialogItem("My side", () => {
                mineClickEvent?.Invoke();
                Dismiss();
            }));
            if (IsDeletablePeer()) {
                // For an Alone row the item stays in the list but is labelled as already removed,
                // and tapping it shows a toast instead of calling peerClickEvent.
                items.Add(new DialogItem(IsAlone() ? "Friend's side(Already removed)" : "Friend's side", () => {
                    if (IsAlone()) {
                        Toast.MakeText(Context, "Already removed", ToastLength.Short).Show();
                    } else {
                        peerClickEvent?.Invoke();
                    }
                    Dismiss();
                }));
            }
            // Both sides needs a friend's side that can still be removed, so it is left out for
            // Alone rows; an inbound row therefore gets only My side.
            if (IsDeletablePeer() && !IsAlone()) {
                items.Add(new DialogItem("Both sides", () => {
                    bothClickEvent?.Invoke();
                    Dismiss();
                }));
            }

            return items;
        }
    }
}
