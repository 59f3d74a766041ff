// Stand-in for Android.Runtime of Xamarin.Android: handle ownership, the binding attributes and JavaCast.
using System;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.All)]
    public class GeneratedEnumAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { }
        public RegisterAttribute(string name, string signature, string connector) { }
    }

    public static class Extensions
    {
        /// <summary>Casts a Java object to the asked type, as a checked cast does.</summary>
        public static T JavaCast<T>(this Java.Lang.Object instance) where T : class => instance as T ?? throw new InvalidCastException();
    }
}
