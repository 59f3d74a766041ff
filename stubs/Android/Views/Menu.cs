// Stand-in for Android.Views.IMenu and IMenuItem, with plain list implementations (MenuBuilder, MenuItemImpl).
using System.Collections.Generic;

namespace Android.Views
{
    public interface IMenuItem
    {
        int ItemId { get; }

        int GroupId { get; }

        string Title { get; }

        IMenuItem SetTitle(string title);
    }

    public interface IMenu
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);

        IMenuItem Add(string title);

        IMenuItem GetItem(int index);

        int Size();

        void Clear();
    }

    public partial class MenuBuilder : Java.Lang.Object, IMenu
    {
        private readonly List<IMenuItem> items = new List<IMenuItem>();

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            // The order argument is ignored and items stay in insertion order, while Android's
            // menu places items by their order value.
            var item = new MenuItemImpl(groupId, itemId, title);
            items.Add(item);
            return item;
        }

        public IMenuItem Add(string title) => Add(0, 0, 0, title);

        public IMenuItem GetItem(int index) => items[index];

        public int Size() => items.Count;

        public void Clear() => items.Clear();
    }

    public partial class MenuItemImpl : Java.Lang.Object, IMenuItem
    {
        public MenuItemImpl(int groupId, int itemId, string title)
        {
            GroupId = groupId;
            ItemId = itemId;
            Title = title;
        }

        public int ItemId { get; }

        public int GroupId { get; }

        public string Title { get; private set; }

        public IMenuItem SetTitle(string title)
        {
            Title = title;
            return this;
        }
    }
}
