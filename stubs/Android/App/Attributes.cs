// Stand-in for the manifest attributes of Xamarin.Android (Android.App.ActivityAttribute,
// ApplicationAttribute) and the Result enum of activities.
using System;
using Android.Content.PM;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed partial class ActivityAttribute : Attribute
    {
        /// <summary>
        /// Xamarin.Android's attribute also has Name, Exported and more.
        /// </summary>
        public string Label { get; set; }

        public bool MainLauncher { get; set; }

        public string Theme { get; set; }

        public string Icon { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed partial class ApplicationAttribute : Attribute
    {
        public bool LargeHeap { get; set; }
    }
}
