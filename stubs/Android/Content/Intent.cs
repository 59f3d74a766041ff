// Stand-in for Android.Content.Intent, ComponentName and ActivityFlags: what to start, with its
// extras. Activities are started by their .NET type; other actions go to the device's apps.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
    }

    public partial class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, string className)
        {
            PackageName = packageName;
            ClassName = className;
        }

        public ComponentName(Context context, Type type) : this(context.PackageName, type.FullName) { }

        public string PackageName { get; }

        public string ClassName { get; }

        /// <summary>The activity type this names, when it is one of the app's.</summary>
        internal Type Type { get; set; }

        public override string ToString() => PackageName + "/" + ClassName;
    }

    public partial class ActivityNotFoundException : Java.Lang.Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public partial class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";

        private Bundle extras;
        private readonly List<string> categories = new List<string>();

        public Intent() { }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = new ComponentName(packageContext, type) { Type = type };
        }

        public Intent(Intent other)
        {
            Action = other.Action;
            Data = other.Data;
            Type = other.Type;
            Flags = other.Flags;
            Component = other.Component;
            ClipData = other.ClipData;
            categories.AddRange(other.categories);
            if (other.extras != null)
                extras = new Bundle(other.extras);
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; set; }

        public ActivityFlags Flags { get; set; }

        public ComponentName Component { get; set; }

        public ClipData ClipData { get; set; }

        /// <summary>A copy of the extras, or null when there are none.</summary>
        public Bundle Extras => extras == null ? null : new Bundle(extras);

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            Type = null;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            Data = null;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent AddCategory(string category)
        {
            // A category added twice stays in this list twice, while Android keeps the categories
            // as a set.
            categories.Add(category);
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        private Intent Put(string name, object value)
        {
            (extras ??= new Bundle()).values[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, bool value) => Put(name, value);

        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        private T Get<T>(string name, T defaultValue) => extras != null && extras.values.TryGetValue(name, out var value) && value is T t ? t : defaultValue;

        public string GetStringExtra(string name) => Get<string>(name, null);

        public bool GetBooleanExtra(string name, bool defaultValue) => Get(name, defaultValue);

        public Java.Lang.Object GetParcelableExtra(string name) => Get<object>(name, null) as Java.Lang.Object;

        /// <summary>The activity that handles this intent: the named one, or the device app for its action.</summary>
        public ComponentName ResolveActivity(Android.Content.PM.PackageManager packageManager) => Stubs.Device.Resolve(this);

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Put(ExtraIntent, target);
            chooser.PutExtra(ExtraTitle, title);
            return chooser;
        }

        public override string ToString()
        {
            // Categories are not printed here, though Android's form lists them as cat=[...].
            var text = "Intent {";
            if (Action != null)
                text += " act=" + Action;
            if (Data != null)
                text += " dat=" + Data;
            if (Type != null)
                text += " typ=" + Type;
            // Flags print by their enum names here, where Android writes flg= in hex, such as
            // 0x10000000.
            if (Flags != 0)
                text += " flg=" + Flags;
            if (Component != null)
                text += " cmp=" + Component;
            if (extras != null)
                text += " (has extras)";
            return text + " }";
        }
    }
}
