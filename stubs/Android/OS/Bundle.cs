// Stand-in for Android.OS.Bundle and IParcelable: a map of named values carried by intents.
using System.Collections.Generic;

namespace Android.OS
{
    /// <summary>Marks values that can travel in a Bundle (Android.Net.Uri is one).</summary>
    public partial interface IParcelable
    {
    }

    public partial class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle() { }

        public Bundle(Bundle other)
        {
            if (other != null)
                foreach (var pair in other.values)
                    values[pair.Key] = pair.Value;
        }

        public int Size() => values.Count;

        public bool IsEmpty => values.Count == 0;

        public ICollection<string> KeySet() => values.Keys;

        public bool ContainsKey(string key) => values.ContainsKey(key);

        public void Remove(string key) => values.Remove(key);

        public Java.Lang.Object Get(string key) => Java.Lang.Object.Wrap(values.TryGetValue(key, out var value) ? value : null);

        private T Read<T>(string key, T defaultValue) => values.TryGetValue(key, out var value) && value is T t ? t : defaultValue;

        public string GetString(string key) => Read<string>(key, null);

        public string GetString(string key, string defaultValue) => Read(key, defaultValue);

        public bool GetBoolean(string key, bool defaultValue = false) => Read(key, defaultValue);

        public int GetInt(string key, int defaultValue = 0) => Read(key, defaultValue);

        public long GetLong(string key, long defaultValue = 0) => Read(key, defaultValue);

        public string[] GetStringArray(string key) => Read<string[]>(key, null);

        public Java.Lang.Object GetParcelable(string key) => Read<object>(key, null) as Java.Lang.Object;

        public void PutString(string key, string value) => values[key] = value;

        public void PutBoolean(string key, bool value) => values[key] = value;

        public void PutInt(string key, int value) => values[key] = value;

        public void PutLong(string key, long value) => values[key] = value;

        public void PutStringArray(string key, string[] value) => values[key] = value;

        public void PutParcelable(string key, IParcelable value) => values[key] = value;

        public void PutAll(Bundle other)
        {
            foreach (var pair in other.values)
                values[pair.Key] = pair.Value;
        }
    }
}

namespace Android.OS
{
    /// <summary>Stand-in for Android.OS.IBinder: a window's token.</summary>
    public partial interface IBinder
    {
    }
}
