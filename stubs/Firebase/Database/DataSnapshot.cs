// Stand-in for Firebase.Database.DataSnapshot: an unchanging copy of one node of the tree, its
// children in key order.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Firebase.Database
{
    public partial class DataSnapshot : Java.Lang.Object
    {
        private readonly DatabaseReference reference;
        private readonly JToken node;

        internal DataSnapshot(DatabaseReference reference, JToken node)
        {
            this.reference = reference;
            this.node = node?.DeepClone();
        }

        public string Key => reference.Key;

        /// <summary>The child at the relative path; its value is null when there is none.</summary>
        public DataSnapshot Child(string path) => new DataSnapshot(reference.Child(path), DatabaseReference.Node(node as JObject ?? new JObject(), FirebaseDatabase.Split(path)));

        /// <summary>Strings, longs, bools, doubles, or for a node a dictionary of them by key; null when empty.</summary>
        public Java.Lang.Object GetValue(bool useExportFormat) => Java.Lang.Object.Wrap(ToValue(node));

        public Java.Lang.IIterable Children => new ChildList(node is JObject children
            ? children.Properties().OrderBy(p => p.Name, System.StringComparer.Ordinal).Select(p => new DataSnapshot(reference.Child(p.Name), p.Value)).ToList()
            : new List<DataSnapshot>());

        private static object ToValue(JToken token)
        {
            if (token is JObject children)
                return children.Properties().ToDictionary(p => p.Name, p => ToValue(p.Value));
            return (token as JValue)?.Value;
        }

        private class ChildList : Java.Lang.Object, Java.Lang.IIterable
        {
            private readonly List<DataSnapshot> children;

            public ChildList(List<DataSnapshot> children) { this.children = children; }

            public Java.Util.IIterator Iterator() => new ChildIterator(children);
        }

        private class ChildIterator : Java.Lang.Object, Java.Util.IIterator
        {
            private readonly List<DataSnapshot> children;
            private int next;

            public ChildIterator(List<DataSnapshot> children) { this.children = children; }

            public bool HasNext => next < children.Count;

            public Java.Lang.Object Next() => children[next++];

            public void Remove() => throw new System.NotSupportedException();
        }
    }
}
