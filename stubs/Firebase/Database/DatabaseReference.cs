// Stand-in for Firebase.Database (Realtime Database client): references into the shared tree of
// Store, push keys, merged updates with server timestamps, removals, single reads and child
// listeners. Every callback runs on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Firebase.Database
{
    public interface IValueEventListener
    {
        void OnDataChange(DataSnapshot snapshot);

        void OnCancelled(DatabaseError error);
    }

    public interface IChildEventListener
    {
        void OnChildAdded(DataSnapshot snapshot, string previousChildName);

        void OnChildChanged(DataSnapshot snapshot, string previousChildName);

        /// <summary>
        /// This stub never calls OnChildMoved; the real client calls it when a child's place in the
        /// query's order changes.
        /// </summary>
        void OnChildMoved(DataSnapshot snapshot, string previousChildName);

        void OnChildRemoved(DataSnapshot snapshot);

        void OnCancelled(DatabaseError error);
    }

    public partial class DatabaseError : Java.Lang.Object
    {
        /// <summary>Firebase's code for an unknown error: the store could not be read or written.</summary>
        public const int UnknownError = -999;

        internal DatabaseError(string message) { Message = message; }

        /// <summary>
        /// The code here is always UnknownError, whatever went wrong; the real client reports the
        /// code of the actual failure, such as permission denied.
        /// </summary>
        public int Code => UnknownError;

        public string Message { get; }
    }

    public static partial class ServerValue
    {
        /// <summary>A placeholder the store replaces with its own time in ms since 1970 UTC.</summary>
        public static readonly Java.Lang.Object Timestamp = new Java.Lang.Object();
    }

    public partial class FirebaseDatabase : Java.Lang.Object
    {
        private static readonly FirebaseDatabase instance = new FirebaseDatabase();

        public static FirebaseDatabase GetInstance(FirebaseApp app) => instance;

        public DatabaseReference GetReference(string path) => new DatabaseReference(Split(path));

        internal static string[] Split(string path) => (path ?? string.Empty).Split('/', StringSplitOptions.RemoveEmptyEntries);
    }

    public partial class DatabaseReference : Java.Lang.Object
    {
        private const string PushChars = "-0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxyz";
        private static readonly Random random = new Random();
        private static readonly int[] lastRandom = new int[12];
        private static long lastPushTime;

        private static readonly List<Listening> listenings = new List<Listening>();

        internal readonly string[] path;

        internal DatabaseReference(string[] path) { this.path = path; }

        public interface ICompletionListener
        {
            void OnComplete(DatabaseError error, DatabaseReference @ref);
        }

        /// <summary>The last part of the path; null for the root.</summary>
        public string Key => path.Length == 0 ? null : path[path.Length - 1];

        public DatabaseReference Child(string pathString) => new DatabaseReference(path.Concat(FirebaseDatabase.Split(pathString)).ToArray());

        /// <summary>A child with a new key: 8 characters of time in ms, then 12 random ones (counted up within one ms), so keys sort by time.</summary>
        public DatabaseReference Push()
        {
            var key = new char[20];
            lock (lastRandom)
            {
                long now = Store.Now;
                bool sameTime = now == lastPushTime;
                lastPushTime = now;
                for (int i = 7; i >= 0; i--, now /= 64)
                    key[i] = PushChars[(int)(now % 64)];
                if (!sameTime)
                {
                    for (int i = 0; i < 12; i++)
                        lastRandom[i] = random.Next(64);
                }
                else
                {
                    int i = 11;
                    for (; i >= 0 && lastRandom[i] == 63; i--)
                        lastRandom[i] = 0;
                    if (i >= 0)
                        lastRandom[i]++;
                }
                for (int i = 0; i < 12; i++)
                    key[8 + i] = PushChars[lastRandom[i]];
            }
            return Child(new string(key));
        }

        /// <summary>Writes each given child (a key may be a path), leaving the others as they are; a null value removes it.</summary>
        public void UpdateChildren(IDictionary<string, Java.Lang.Object> update, ICompletionListener listener)
        {
            var values = update.Select(pair => (child: FirebaseDatabase.Split(pair.Key), value: pair.Value)).ToList();
            Write(listener, (tree, now) =>
            {
                // Only the ServerValue.Timestamp object itself, matched by reference, is turned
                // into the store's time; any other value is unwrapped and stored as a single JSON
                // value.
                foreach (var (child, value) in values)
                    Set(tree, path.Concat(child).ToArray(), ReferenceEquals(value, ServerValue.Timestamp) ? new JValue(now) : ToToken(Java.Lang.Object.Unwrap(value)));
            });
        }

        public void RemoveValue(ICompletionListener listener) => Write(listener, (tree, now) => Set(tree, path, null));

        public void AddListenerForSingleValueEvent(IValueEventListener listener)
        {
            Store.Enqueue(() =>
            {
                try
                {
                    DataSnapshot snapshot = new DataSnapshot(this, Node(Store.Read(), path));
                    Store.Post(() => listener.OnDataChange(snapshot));
                }
                catch (Exception e)
                {
                    Store.Post(() => listener.OnCancelled(new DatabaseError(e.Message)));
                }
            });
        }

        /// <summary>Calls OnChildAdded for each child there is, then reports the children added, changed and removed by any process.</summary>
        public IChildEventListener AddChildEventListener(IChildEventListener listener)
        {
            lock (listenings)
                listenings.Add(new Listening { Reference = this, Listener = listener });
            // Enqueue(null) only wakes the worker, whose poll after the empty call then reports
            // each present child as added. Child events here come from polling the shared file
            // about every 150 ms and stop while offline. So even this process's own writes reach
            // listeners only once they are stored, unlike the real client, which raises them at
            // once from its local copy.
            Store.Enqueue(null);
            return listener;
        }

        public void RemoveEventListener(IChildEventListener listener)
        {
            lock (listenings)
            {
                foreach (Listening listening in listenings.Where(l => l.Listener == listener && l.Reference.path.SequenceEqual(path)).ToList())
                {
                    listening.Removed = true;
                    listenings.Remove(listening);
                }
            }
        }

        public override string ToString() => "/" + string.Join("/", path);

        private void Write(ICompletionListener listener, Action<JObject, long> change)
        {
            Store.Enqueue(() =>
            {
                DatabaseError error = null;
                try
                {
                    Store.Change(change);
                }
                catch (Exception e)
                {
                    error = new DatabaseError(e.Message);
                }
                Store.Post(() => listener?.OnComplete(error, this));
            });
        }

        internal static void Poll(JObject tree)
        {
            List<Listening> list;
            lock (listenings)
                list = listenings.ToList();
            foreach (Listening listening in list)
            {
                DatabaseReference reference = listening.Reference;
                var now = new SortedDictionary<string, JToken>(StringComparer.Ordinal);
                if (Node(tree, reference.path) is JObject node)
                {
                    foreach (JProperty property in node.Properties())
                        now[property.Name] = property.Value;
                }
                string previous = null;
                foreach (var old in listening.Known.Where(pair => !now.ContainsKey(pair.Key)))
                    Call(listening, l => l.OnChildRemoved(new DataSnapshot(reference.Child(old.Key), old.Value)));
                foreach (var pair in now)
                {
                    string before = previous;
                    DataSnapshot snapshot = new DataSnapshot(reference.Child(pair.Key), pair.Value);
                    if (!listening.Known.TryGetValue(pair.Key, out JToken old))
                        Call(listening, l => l.OnChildAdded(snapshot, before));
                    else if (!JToken.DeepEquals(old, pair.Value))
                        Call(listening, l => l.OnChildChanged(snapshot, before));
                    previous = pair.Key;
                }
                listening.Known = now;
            }
        }

        private static void Call(Listening listening, Action<IChildEventListener> call)
        {
            Store.Post(() =>
            {
                if (!listening.Removed)
                    call(listening.Listener);
            });
        }

        internal static JToken Node(JObject tree, string[] path)
        {
            JToken node = tree;
            foreach (string part in path)
                node = (node as JObject)?[part];
            return node;
        }

        /// <summary>Puts the value at the path (null removes it); nodes left without children vanish, as in Firebase.</summary>
        private static void Set(JObject tree, string[] path, JToken value)
        {
            if (path.Length == 0)
            {
                tree.RemoveAll();
                return;
            }
            var parents = new List<JObject> { tree };
            for (int i = 0; i < path.Length - 1; i++)
            {
                JObject parent = parents[i];
                if (!(parent[path[i]] is JObject child))
                {
                    if (value == null)
                        return;
                    child = new JObject();
                    parent[path[i]] = child;
                }
                parents.Add(child);
            }
            if (value == null)
                parents[path.Length - 1].Remove(path[path.Length - 1]);
            else
                parents[path.Length - 1][path[path.Length - 1]] = value;
            for (int i = path.Length - 1; i > 0 && !parents[i].HasValues; i--)
                parents[i - 1].Remove(path[i - 1]);
        }

        private static JToken ToToken(object value) => value == null ? null : new JValue(value);

        private class Listening
        {
            public DatabaseReference Reference;
            public IChildEventListener Listener;
            public volatile bool Removed;
            public IDictionary<string, JToken> Known = new Dictionary<string, JToken>();
        }
    }
}
