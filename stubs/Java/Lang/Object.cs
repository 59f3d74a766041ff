// Stand-in for Java.Lang.Object of Xamarin.Android: the base of every Java-side object. It holds a
// .NET value when made from one (string, number, bool), as the conversions of Xamarin do.
using System;

namespace Java.Lang
{
    public partial class Object : IDisposable
    {
        /// <summary>The .NET value this object wraps, or this object itself.</summary>
        protected internal object Value { get; private set; }

        public Object() { Value = this; }

        /// <summary>
        /// This stub ignores the handle and ownership, unlike Xamarin, which binds the object to
        /// that JNI reference.
        /// </summary>
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : this() { }

        public static Object Wrap(object value) => value == null ? null : value as Object ?? new Object { Value = value };

        public static object Unwrap(Object value) => value?.Value;

        /// <summary>
        /// This does nothing in this stub, while Xamarin's Dispose releases the object's JNI
        /// reference.
        /// </summary>
        public virtual void Dispose() { }

        public override string ToString() => ReferenceEquals(Value, this) ? base.ToString() : Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);

        public override bool Equals(object obj) => ReferenceEquals(Value, this) ? base.Equals(obj) : obj is Object o && Equals(Value, o.Value);

        public override int GetHashCode() => ReferenceEquals(Value, this) ? base.GetHashCode() : Value.GetHashCode();

        public static implicit operator Object(string value) => Wrap(value);
        public static implicit operator Object(int value) => Wrap(value);
        public static implicit operator Object(long value) => Wrap(value);
        public static implicit operator Object(bool value) => Wrap(value);
        public static implicit operator Object(double value) => Wrap(value);
        public static implicit operator Object(float value) => Wrap(value);

        public static explicit operator string(Object value) => value?.ToString();
        public static explicit operator int(Object value) => Convert.ToInt32(value.Value);
        public static explicit operator long(Object value) => Convert.ToInt64(value.Value);
        public static explicit operator bool(Object value) => Convert.ToBoolean(value.Value);
        public static explicit operator double(Object value) => Convert.ToDouble(value.Value);
        public static explicit operator float(Object value) => Convert.ToSingle(value.Value);
    }

    public interface IRunnable
    {
        void Run();
    }

    /// <summary>Stand-in for Java.Lang.Runnable: runs the given action.</summary>
    public class Runnable : Object, IRunnable
    {
        private readonly Action action;

        public Runnable(Action action) { this.action = action; }

        public void Run() => action?.Invoke();
    }
}
