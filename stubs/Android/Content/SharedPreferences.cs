// Stand-in for Android.Content.ISharedPreferences and its editor, with the implementation that
// keeps each named set in $HOME/.prefs/<name>.json (the device's own storage).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Android.Content
{
    public interface ISharedPreferences
    {
        bool Contains(string key);
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        float GetFloat(string key, float defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        void Apply();
        bool Commit();
    }

    /// <summary>One named preferences file; Context.GetSharedPreferences gets it through Get(name).</summary>
    public partial class SharedPreferencesImpl : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferencesImpl> opened = new Dictionary<string, SharedPreferencesImpl>();
        private readonly string file;
        private readonly Dictionary<string, object> values;

        private SharedPreferencesImpl(string file)
        {
            this.file = file;
            values = System.IO.File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(System.IO.File.ReadAllText(file)) : new Dictionary<string, object>();
        }

        /// <summary>The preferences named name on this device (one instance per file, as Android keeps).</summary>
        public static ISharedPreferences Get(string name)
        {
            string file = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile) + "/.prefs/" + name + ".json";
            lock (opened)
            {
                if (!opened.TryGetValue(file, out SharedPreferencesImpl prefs))
                {
                    prefs = new SharedPreferencesImpl(file);
                    opened[file] = prefs;
                }
                return prefs;
            }
        }

        private object Find(string key)
        {
            lock (values)
            {
                return values.TryGetValue(key, out object value) ? value : null;
            }
        }

        public bool Contains(string key) => Find(key) != null;

        public string GetString(string key, string defValue) => (string)Find(key) ?? defValue;

        public bool GetBoolean(string key, bool defValue) => Find(key) is object v ? (bool)v : defValue;

        /// <summary>
        /// Convert here also turns a value stored under another numeric type into an int, where
        /// Android throws ClassCastException; after a reload, Newtonsoft gives whole numbers as
        /// long and fractions as double.
        /// </summary>
        public int GetInt(string key, int defValue) => Find(key) is object v ? Convert.ToInt32(v) : defValue;

        public long GetLong(string key, long defValue) => Find(key) is object v ? Convert.ToInt64(v) : defValue;

        public float GetFloat(string key, float defValue) => Find(key) is object v ? Convert.ToSingle(v) : defValue;

        public ISharedPreferencesEditor Edit() => new Editor(this);

        private class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferencesImpl prefs;
            private readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            private bool clear;

            public Editor(SharedPreferencesImpl prefs)
            {
                this.prefs = prefs;
            }

            private ISharedPreferencesEditor Put(string key, object value)
            {
                changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);

            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);

            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);

            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);

            public ISharedPreferencesEditor Remove(string key) => Put(key, null);

            public ISharedPreferencesEditor Clear()
            {
                clear = true;
                return this;
            }

            /// <summary>
            /// Apply writes the file at once on the calling thread here, where Android updates
            /// memory at once and writes the file later in the background.
            /// </summary>
            public void Apply() => Commit();

            /// <summary>Changes the values in memory at once and writes the file.</summary>
            public bool Commit()
            {
                lock (prefs.values)
                {
                    if (clear)
                    {
                        prefs.values.Clear();
                    }
                    foreach (var change in changes)
                    {
                        if (change.Value == null)
                        {
                            prefs.values.Remove(change.Key);
                        }
                        else
                        {
                            prefs.values[change.Key] = change.Value;
                        }
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(prefs.file));
                    System.IO.File.WriteAllText(prefs.file + ".tmp", JsonConvert.SerializeObject(prefs.values));
                    System.IO.File.Move(prefs.file + ".tmp", prefs.file, true);
                }
                // A failing write throws from the lines above, instead of giving false as
                // Android's commit does.
                return true;
            }
        }
    }
}
