// Stand-in for Android.OS.Looper and Handler: the app's main (UI) thread with its message loop.
// The main looper runs on its own thread at real time; the host and tests hand work to it with Run.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public partial class Looper : Java.Lang.Object
    {
        private static readonly Lazy<Looper> main = new Lazy<Looper>(() => new Looper());

        private readonly List<(long due, long order, Action action, object token)> queue = new List<(long, long, Action, object)>();
        private readonly Thread thread;
        private long order;

        /// <summary>Set by the host to see exceptions that escape a posted message (Android would crash).</summary>
        public static Action<Exception> UncaughtException = e => Console.Error.WriteLine("main thread: " + e);

        private Looper()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public static Looper MainLooper => main.Value;


        public bool IsCurrentThread => System.Threading.Thread.CurrentThread == thread;

        private static long Now => System.Environment.TickCount64;

        internal void Enqueue(Action action, long delayMillis, object token)
        {
            lock (queue)
            {
                queue.Add((Now + Math.Max(0, delayMillis), order++, action, token));
                Monitor.PulseAll(queue);
            }
        }

        internal void Remove(Func<object, bool> match)
        {
            lock (queue)
                queue.RemoveAll(item => match(item.token));
        }

        /// <summary>Runs the action on the main thread and waits for it; its exception is thrown here.</summary>
        public void Run(Action action)
        {
            if (IsCurrentThread)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }, 0, null);
                done.Wait();
            }
            if (error != null)
                throw new AggregateException(error);
        }

        /// <summary>Runs the function on the main thread and returns its result.</summary>
        public T Run<T>(Func<T> function)
        {
            T result = default;
            Run(() => { result = function(); });
            return result;
        }

        /// <summary>Waits until every message due by now has run.</summary>
        public void Idle() => Run(() => { });

        private void Loop()
        {
            while (true)
            {
                Action next = null;
                lock (queue)
                {
                    while (next == null)
                    {
                        int index = -1;
                        for (int i = 0; i < queue.Count; i++)
                            if (index < 0 || queue[i].due < queue[index].due || (queue[i].due == queue[index].due && queue[i].order < queue[index].order))
                                index = i;
                        if (index < 0)
                        {
                            Monitor.Wait(queue);
                            continue;
                        }
                        long wait = queue[index].due - Now;
                        if (wait > 0)
                        {
                            Monitor.Wait(queue, (int)Math.Min(wait, int.MaxValue));
                            continue;
                        }
                        next = queue[index].action;
                        queue.RemoveAt(index);
                    }
                }
                try { next(); }
                catch (Exception e) { UncaughtException?.Invoke(e); }
            }
        }
    }

    public partial class Handler : Java.Lang.Object
    {
        private readonly Looper looper;

        public Handler() : this(Looper.MainLooper) { }

        public Handler(Looper looper) { this.looper = looper; }

        public Looper Looper => looper;

        public bool Post(Action action) => PostDelayed(action, 0);

        public bool Post(Java.Lang.IRunnable runnable) => PostDelayed(runnable, 0);

        public bool PostDelayed(Action action, long delayMillis)
        {
            looper.Enqueue(action, delayMillis, this);
            return true;
        }

        public bool PostDelayed(Java.Lang.IRunnable runnable, long delayMillis)
        {
            looper.Enqueue(runnable.Run, delayMillis, (this, runnable));
            return true;
        }

        public void RemoveCallbacks(Java.Lang.IRunnable runnable) => looper.Remove(token => Equals(token, (this, runnable)));

        /// <summary>A null token removes every callback and message this handler posted.</summary>
        public void RemoveCallbacksAndMessages(Java.Lang.Object token) => looper.Remove(t => ReferenceEquals(t, this) || (t is ValueTuple<Handler, Java.Lang.IRunnable> pair && pair.Item1 == this));
    }
}
