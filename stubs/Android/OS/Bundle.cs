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

        public bool ContainsKey(string key) => values.ContainsKey(key);

        public string GetString(string key) => values.TryGetValue(key, out var value) ? value as string : null;

        public void PutString(string key, string value) => values[key] = value;
    }
}

namespace Android.OS
{
    /// <summary>Stand-in for Android.OS.IBinder: a window's token.</summary>
    public partial interface IBinder
    {
    }
}
