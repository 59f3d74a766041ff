// Stand-in for Android.OS.AsyncTask (the non-generic Xamarin form): DoInBackground runs on a
// worker thread of its own; progress, result and cancellation come back on the main looper.
using System.Threading;

namespace Android.OS
{
    public enum AsyncTaskStatus
    {
        Pending,
        Running,
        Finished,
    }

    public abstract partial class AsyncTask : Java.Lang.Object
    {
        private volatile bool cancelled;
        private Thread worker;

        public AsyncTaskStatus Status { get; private set; } = AsyncTaskStatus.Pending;

        protected abstract Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params);

        protected virtual void OnPreExecute() { }

        protected virtual void OnProgressUpdate(params Java.Lang.Object[] values) { }

        protected virtual void OnPostExecute(Java.Lang.Object result) { }

        protected virtual void OnCancelled() { }

        protected virtual void OnCancelled(Java.Lang.Object result) => OnCancelled();

        /// <summary>Here every task has a thread of its own, so the pool executor is a plain marker.</summary>
        public static Java.Util.Concurrent.IExecutor ThreadPoolExecutor { get; }

        /// <summary>
        /// The executor is ignored, and the task runs on a thread of its own as with Execute.
        /// </summary>
        public AsyncTask ExecuteOnExecutor(Java.Util.Concurrent.IExecutor exec, params Java.Lang.Object[] @params) => Execute(@params);

        public AsyncTask Execute(params Java.Lang.Object[] @params)
        {
            if (Status != AsyncTaskStatus.Pending)
                throw new Java.Lang.Exception("Cannot execute task: the task is already " + (Status == AsyncTaskStatus.Running ? "running." : "finished."));
            Status = AsyncTaskStatus.Running;
            OnPreExecute();
            // Each task gets its own thread, so tasks started with Execute run side by side here,
            // while Android runs them one after another on a serial executor.
            worker = new Thread(() =>
            {
                Java.Lang.Object result = null;
                try
                {
                    result = DoInBackground(@params);
                }
                catch (System.Exception e)
                {
                    // A cancelled task that was interrupted ends quietly; any other escape crashes, as on Android.
                    if (!cancelled)
                        Looper.MainLooper.Enqueue(() => throw new Java.Lang.Exception("An error occurred while executing DoInBackground()", e), 0, this);
                }
                Looper.MainLooper.Enqueue(() =>
                {
                    Status = AsyncTaskStatus.Finished;
                    if (cancelled)
                        OnCancelled(result);
                    else
                        OnPostExecute(result);
                }, 0, this);
            }) { IsBackground = true, Name = "AsyncTask " + GetType().Name };
            worker.Start();
            return this;
        }

        protected void PublishProgress(params Java.Lang.Object[] values)
        {
            if (!cancelled)
                Looper.MainLooper.Enqueue(() =>
                {
                    if (!cancelled)
                        OnProgressUpdate(values);
                }, 0, this);
        }

        public bool Cancel(bool mayInterruptIfRunning)
        {
            if (Status == AsyncTaskStatus.Finished || cancelled)
                return false;
            cancelled = true;
            if (mayInterruptIfRunning)
                worker?.Interrupt();
            return true;
        }
    }
}
