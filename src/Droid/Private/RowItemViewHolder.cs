/*
 * Hands each list entry's binding to the item view this holder was created with: a row goes to its
 * RowItemView's Update with the payload and date flag, and a date or an error goes to its own item
 * view.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Ghost.Shared.Core;
using Ghost.Shared.Util;

namespace Ghost.Droid.Private
{
    /// <summary>
    /// Passes each entry to the view it was created with: rows, date headers or errors.
    /// </summary>
    public class RowItemViewHolder : RecyclerView.ViewHolder
    {
        public RowItemViewHolder(View itemView) : base(itemView)
        {
        }

        public void Update(Row row, Java.Lang.Object payload, bool dateVisible)
        {
            // A row whose holder wraps no row item is logged and skipped; a date or an error on
            // the wrong view is skipped without a log.
            if (!(ItemView is RowItemView view))
            {
                Logger.Write("<Error> [Update Row failed]");
                return;
            }
            view.Update(row, payload, dateVisible);
        }

        public void Update(Date date)
        {
            (ItemView as DateItemView)?.Update(date);
        }

        public void Update(Error error)
        {
            (ItemView as ErrorItemView)?.Update(error);
        }
    }
}
