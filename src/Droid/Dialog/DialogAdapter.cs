/*
 * Binds a list of DialogItem objects to a RecyclerView as centred white-on-dark text rows. The
 * click handler is wired once when a holder is created and looks up the item at tap time, so a
 * recycled holder runs the item it currently shows.
 */
using System.Collections.Generic;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Ghost.Droid.Util;

namespace Ghost.Droid.Dialog {

    /// <summary>
    /// Lists dialog items as full-width rows; a tap on a row runs its item.
    /// </summary>
    public class DialogAdapter : RecyclerView.Adapter {

        private readonly List<DialogItem> items;

        public DialogAdapter(List<DialogItem> items) {
            // The list is kept by reference rather than copied, so ItemCount and binding always
            // read the caller's current list.
            this.items = items;
        }

        public override int ItemCount => items.Count;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) {
            var text = new TextView(parent.Context);
            // The 15 is converted by PXConvertor before it is used as pixel padding, so the
            // spacing follows the screen's density.
            int padding = PXConvertor.GetInstance().ToPX(15);
            text.SetPadding(padding, padding, padding, padding);
            text.LayoutParameters = new RecyclerView.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            text.Gravity = GravityFlags.Center;
            text.SetTextSize(ComplexUnitType.Sp, 20);
            text.SetTextColor(Color.White);
            text.SetBackgroundColor(new Color(51, 51, 51));

            var holder = new DialogItemViewHolder(text);
            // Capturing the holder instead of a position means the index is read at tap time,
            // after any recycling has rebound the holder.
            text.Click += (sender, e) => {
                // A holder not bound to a position reports -1.
                if (holder.AdapterPosition == RecyclerView.NoPosition) {
                    return;
                }
                items[holder.AdapterPosition].Click();
            };
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) {
            ((TextView)holder.ItemView).Text = items[position].GetText();
        }

        private class DialogItemViewHolder : RecyclerView.ViewHolder {

            public DialogItemViewHolder(View itemView) : base(itemView) {
            }
        }
    }
}
