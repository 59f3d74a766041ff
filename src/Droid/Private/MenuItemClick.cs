/*
 * Forwards a popup menu's clicked item ID to the stored action.
 */
using System;
using Android.Views;
using Android.Widget;

namespace Ghost.Droid.Private
{
    public class MenuItemClick : Java.Lang.Object, PopupMenu.IOnMenuItemClickListener
    {
        private readonly Action<int> clickEvent;

        public MenuItemClick(Action<int> clickEvent)
        {
            this.clickEvent = clickEvent;
        }

        public bool OnMenuItemClick(IMenuItem item)
        {
            clickEvent?.Invoke(item.ItemId);
            // Reports the click as handled even when no action was supplied.
            return true;
        }
    }
}
