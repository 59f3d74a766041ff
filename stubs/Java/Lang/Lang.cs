// Stand-in for the rest of Java.Lang that the app calls: Throwable and Exception (thrown as .NET
// exceptions, as Xamarin does), InterruptedException, Thread.Sleep, ICharSequence and String.
using System;

namespace Java.Lang
{
    public partial class Throwable : System.Exception
    {
        public Throwable() { }

        public Throwable(string message) : base(message) { }

        public Throwable(string message, System.Exception cause) : base(message, cause) { }
    }

    public partial class Exception : Throwable
    {
        public Exception() { }

        public Exception(string message) : base(message) { }

        public Exception(string message, System.Exception cause) : base(message, cause) { }
    }

    public partial class InterruptedException : Exception
    {
        public InterruptedException() { }

        public InterruptedException(string message) : base(message) { }
    }

    public partial class Thread : Object
    {
        /// <summary>Sleeps the calling thread; an interrupt (AsyncTask.Cancel(true)) throws InterruptedException.</summary>
        public static void Sleep(long millis)
        {
            try
            {
                System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(millis));
            }
            catch (System.Threading.ThreadInterruptedException)
            {
                // In this stub only a .NET Thread.Interrupt lands here, while Xamarin's
                // Thread.Sleep calls java.lang.Thread.sleep, which throws on a Java-side
                // interrupt.
                throw new InterruptedException();
            }
        }
    }

    public partial interface ICharSequence
    {
        int Length();

        char CharAt(int index);

        string ToString();
    }

    public partial class String : Object, ICharSequence
    {
        private readonly string text;

        public String(string text)
        {
            this.text = text ?? string.Empty;
        }

        public int Length() => text.Length;

        public char CharAt(int index) => text[index];

        public override string ToString() => text;
    }
}
