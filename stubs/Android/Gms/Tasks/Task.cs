// Stand-in for Android.Gms.Tasks (Google Play services tasks): a task that completes once, with a
// result or an exception, and calls its listeners on the main thread.
using System.Collections.Generic;

namespace Android.Gms.Tasks
{
    public interface IOnCompleteListener
    {
        void OnComplete(Task task);
    }

    public interface IOnSuccessListener
    {
        void OnSuccess(Java.Lang.Object result);
    }

    public interface IOnFailureListener
    {
        void OnFailure(Java.Lang.Exception e);
    }

    public partial class Task : Java.Lang.Object
    {
        private readonly List<(int kind, object listener)> listeners = new List<(int, object)>();
        private bool complete;
        private Java.Lang.Object result;
        private Java.Lang.Exception exception;

        public Task AddOnCompleteListener(IOnCompleteListener listener) => Add(0, listener);

        public Task AddOnSuccessListener(IOnSuccessListener listener) => Add(1, listener);

        public Task AddOnFailureListener(IOnFailureListener listener) => Add(2, listener);

        /// <summary>Completes the task once; the listeners run on the main thread.</summary>
        internal void Finish(Java.Lang.Object result, Java.Lang.Exception exception)
        {
            List<(int, object)> list;
            lock (listeners)
            {
                if (complete)
                    return;
                complete = true;
                this.result = result;
                this.exception = exception;
                list = new List<(int, object)>(listeners);
            }
            foreach (var (kind, listener) in list)
                Call(kind, listener);
        }

        internal bool IsDone
        {
            get { lock (listeners) return complete; }
        }

        private Task Add(int kind, object listener)
        {
            lock (listeners)
            {
                listeners.Add((kind, listener));
                if (!complete)
                    return this;
            }
            Call(kind, listener);
            return this;
        }

        private void Call(int kind, object listener)
        {
            new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
            {
                if (kind == 0)
                    ((IOnCompleteListener)listener).OnComplete(this);
                else if (kind == 1 && exception == null)
                    ((IOnSuccessListener)listener).OnSuccess(result);
                else if (kind == 2 && exception != null)
                    ((IOnFailureListener)listener).OnFailure(exception);
            });
        }
    }
}
