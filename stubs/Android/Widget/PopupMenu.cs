// Stand-in for Android.Widget.PopupMenu: keeps its items; shown menus wait in Stubs.Device.Popups for the
// host to list them and tap an item.
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public partial class PopupMenu : Java.Lang.Object
    {
        private IOnMenuItemClickListener listener;

        public PopupMenu(Context context, View anchor)
        {
            Context = context;
            Anchor = anchor;
        }

        public Context Context { get; }

        public View Anchor { get; }

        public IMenu Menu { get; } = new MenuBuilder();

        public void SetOnMenuItemClickListener(IOnMenuItemClickListener listener) => this.listener = listener;

        public void Show()
        {
            lock (Stubs.Device.Popups)
            {
                if (!Stubs.Device.Popups.Contains(this))
                {
                    Stubs.Device.Popups.Add(this);
                }
            }
        }

        public void Dismiss()
        {
            lock (Stubs.Device.Popups)
            {
                Stubs.Device.Popups.Remove(this);
            }
        }

        /// <summary>A tap on an item: the listener hears it and the menu closes.</summary>
        internal void Tap(IMenuItem item)
        {
            listener?.OnMenuItemClick(item);
            Dismiss();
        }

        public interface IOnMenuItemClickListener
        {
            bool OnMenuItemClick(IMenuItem item);
        }
    }
}
