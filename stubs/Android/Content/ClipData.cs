// Stand-in for Android.Content.ClipData: a clip of items, each a text or a URI (the clipboard's
// content, and the several URIs a picker returns at once).
using System.Collections.Generic;

namespace Android.Content
{
    public partial class ClipData : Java.Lang.Object
    {
        private readonly List<Item> items = new List<Item>();

        public ClipData(string label, string[] mimeTypes, Item item)
        {
            Label = label;
            MimeTypes = mimeTypes;
            items.Add(item);
        }

        public string Label { get; }

        public string[] MimeTypes { get; }

        public int ItemCount => items.Count;

        public Item GetItemAt(int index)
        {
            return items[index];
        }

        public void AddItem(Item item)
        {
            items.Add(item);
        }

        public static ClipData NewPlainText(string label, string text)
        {
            return new ClipData(label, new[] { "text/plain" }, new Item(text));
        }

        public partial class Item : Java.Lang.Object
        {
            public Item(string text)
            {
                Text = text;
            }

            public Item(Android.Net.Uri uri)
            {
                Uri = uri;
            }

            public string Text { get; }

            public Android.Net.Uri Uri { get; }
        }
    }
}
