/*
 * Offers two actions, Modify and Remove, for a Peer whose Profile is shown in the title. The
 * constructor builds a bold one-line title above a RecyclerView list fed by DialogAdapter with
 * items from CreateItemList. Tapping an item reports its SelectType to the callback and dismisses
 * the dialog. Show then sizes the window to the screen width less ToPX(50).
 */
using System.Collections.Generic;
using Android.App;
using Android.Widget;
using Orientation = Android.Widget.Orientation;
using Android.Views;
using Android.Graphics;

using Ghost.Shared.Core;
using Android.Runtime;
using Android.Content.Res;
using Android.Util;
using Android.Views.Animations;
using Ghost.Droid.Util;

namespace Ghost.Droid.Dialog {

    public class PeerDialog : AlertDialog {

        public enum SelectType {
            Modify,
            Remove,
        }

        private readonly Peer peer;
        /// <summary>
        /// Null is allowed: the items then only close the dialog.
        /// </summary>
        private readonly System.Action<SelectType> selectEvent;

        public PeerDialog(Android.Content.Context context, Peer peer, System.Action<SelectType> selectEvent) : base(context) {
            this.peer = peer;
            this.selectEvent = selectEvent;

            InitView();
        }

        private void InitView() {
            var layout = new LinearLayout(Context) {
                Orientation = Orientation.Vertical
            };

            layout.AddView(CreateTitle());
            layout.AddView(CreateRecycler());

            SetView(layout);
            Window.SetBackgroundDrawableResource(Resource.Drawable.dialog_background);
        }

        public override void Show() {
            base.Show();
            // Sized after base.Show() so the width applies to the shown window.
            int width = ScreenResolution.GetInstance().Width() - PXConvertor.GetInstance().ToPX(50);
            Window.SetLayout(width, ViewGroup.LayoutParams.WrapContent);
        }

        /// <summary>
        /// Each item's action reports its choice first and only then dismisses, so a callback that
        /// throws leaves the dialog open.
        /// </summary>
        List<DialogItem> CreateItemList() {
            List<DialogItem> items = new List<DialogItem>();
            items.Add(new DialogItem("Modify", () => {
                selectEvent?.Invoke(SelectType.Modify);
                Dismiss();
            }));
            items.Add(new DialogItem("Remove", () => {
                selectEvent?.Invoke(SelectType.Remove);
                Dismiss();
            }));

            return items;
        }

        private Android.Support.V7.Widget.RecyclerView CreateRecycler() {
            var recycler = new Android.Support.V7.Widget.RecyclerView(Context);
            recycler.SetAdapter(new DialogAdapter(CreateItemList()));
            // The LinearLayoutManager lays the items out as a vertical list; without a layout
            // manager the RecyclerView shows nothing.
            recycler.SetLayoutManager(new Android.Support.V7.Widget.LinearLayoutManager(Context));
            return recycler;
        }

        private TextView CreateTitle() {
            var text = new TextView(Context);
            int vertical = PXConvertor.GetInstance().ToPX(15);
            int horizontal = PXConvertor.GetInstance().ToPX(8);
            text.SetPadding(horizontal, vertical, horizontal, vertical);
            // peer.Profile is read here, during construction, so a null peer fails as soon as the
            // dialog is built.
            text.Text = "Select action (" + peer.Profile + ")";
            text.Gravity = GravityFlags.Center;
            text.SetTextSize(ComplexUnitType.Sp, 25);
            text.SetTextColor(new Color(51, 51, 51));
            text.SetTypeface(text.Typeface, TypefaceStyle.Bold);
            // A long profile is cut at the end with an ellipsis, since the title is limited to one
            // line below.
            text.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
            text.SetMaxLines(1);

            return text;
        }
    }
}
