// Stand-in for Firebase.Storage (Cloud Storage client): stored objects are files under storage/ in
// the Store folder; uploads, downloads and deletes are tasks with progress, pause, resume, cancel,
// success and failure listeners called on the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Uri = Android.Net.Uri;

namespace Firebase.Storage
{
    public interface IOnProgressListener
    {
        void OnProgress(Java.Lang.Object snapshot);
    }

    public interface IOnPausedListener
    {
        void OnPaused(Java.Lang.Object snapshot);
    }

    public partial class FirebaseStorage : Java.Lang.Object
    {
        private static readonly FirebaseStorage instance = new FirebaseStorage();

        public static FirebaseStorage GetInstance(FirebaseApp app) => instance;

        public StorageReference GetReference(string location) => new StorageReference(location);
    }

    public partial class StorageMetadata : Java.Lang.Object
    {
        private readonly Dictionary<string, string> custom;

        private StorageMetadata(Dictionary<string, string> custom) { this.custom = custom; }

        public partial class Builder : Java.Lang.Object
        {
            private readonly Dictionary<string, string> custom = new Dictionary<string, string>();

            public Builder SetCustomMetadata(string key, string value)
            {
                custom[key] = value;
                return this;
            }

            public StorageMetadata Build() => new StorageMetadata(new Dictionary<string, string>(custom));
        }
    }

    public partial class StorageReference : Java.Lang.Object
    {
        private readonly string path;

        internal StorageReference(string path) { this.path = string.Join("/", Database.FirebaseDatabase.Split(path)); }

        public StorageReference Child(string pathString) => new StorageReference(path + "/" + pathString);

        private string StoredFile => Path.Combine(Store.Dir, "storage", path);

        public UploadTask PutFile(Uri uri, StorageMetadata metadata) => PutFile(uri, metadata, null);

        /// <summary>Uploads the file at the file:// uri; with the session uri of an earlier upload, goes on from the bytes that one sent.</summary>
        public UploadTask PutFile(Uri uri, StorageMetadata metadata, Uri existingUploadUri)
        {
            string part = existingUploadUri?.Path;
            if (part == null)
            {
                Directory.CreateDirectory(Path.Combine(Store.Dir, "uploads"));
                part = Path.Combine(Store.Dir, "uploads", Guid.NewGuid().ToString("N"));
            }
            var task = new UploadTask(Uri.FromFile(new Java.IO.File(part)));
            string stored = StoredFile;
            // The metadata argument is not kept with the stored object here, while a real upload
            // stores its custom metadata on the object.
            task.Copy(uri.Path, part, File.Exists(part) ? new FileInfo(part).Length : 0, () =>
            {
                Directory.CreateDirectory(Path.GetDirectoryName(stored));
                File.Move(part, stored, true);
            }, () => File.Delete(part));
            return task;
        }

        public FileDownloadTask GetFile(Java.IO.File destinationFile)
        {
            var task = new FileDownloadTask();
            task.Copy(StoredFile, destinationFile.AbsolutePath, 0, null, null);
            return task;
        }

        public Android.Gms.Tasks.Task Delete()
        {
            var task = new Android.Gms.Tasks.Task();
            string stored = StoredFile;
            System.Threading.Tasks.Task.Run(() =>
            {
                Store.WaitOnline();
                if (File.Exists(stored))
                {
                    File.Delete(stored);
                    task.Finish(null, null);
                }
                else
                {
                    // The failure here is a plain Java exception, not a StorageException with an
                    // object-not-found code as from the real client.
                    task.Finish(null, new Java.Lang.Exception("Object does not exist at location."));
                }
            });
            return task;
        }
    }

    public abstract partial class StorageTask : Android.Gms.Tasks.Task
    {
        private const int ChunkSize = 256 * 1024;
        private const int ChunkMillis = 20;

        private readonly List<IOnProgressListener> progressListeners = new List<IOnProgressListener>();
        private readonly List<IOnPausedListener> pausedListeners = new List<IOnPausedListener>();
        private readonly object gate = new object();
        private bool paused;
        private bool cancelled;
        internal long Transferred;
        internal long Total;

        public StorageTask AddOnProgressListener(IOnProgressListener listener)
        {
            lock (gate)
                progressListeners.Add(listener);
            return this;
        }

        public StorageTask AddOnPausedListener(IOnPausedListener listener)
        {
            lock (gate)
                pausedListeners.Add(listener);
            return this;
        }

        /// <summary>Stops the transfer where it is; the paused listeners get its snapshot.</summary>
        public bool Pause()
        {
            lock (gate)
            {
                if (IsDone || paused || cancelled)
                    return false;
                paused = true;
                Report(false);
            }
            return true;
        }

        public bool Resume()
        {
            lock (gate)
            {
                if (IsDone || !paused)
                    return false;
                paused = false;
                Monitor.PulseAll(gate);
            }
            return true;
        }

        /// <summary>Stops the transfer for good; the task fails, as the real one does.</summary>
        public bool Cancel()
        {
            lock (gate)
            {
                if (IsDone || cancelled)
                    return false;
                cancelled = true;
                Monitor.PulseAll(gate);
            }
            return true;
        }

        internal abstract Java.Lang.Object Snapshot();

        /// <summary>Copies source into target from the offset in chunks at a steady pace, then runs done (or dropped when cancelled).</summary>
        internal void Copy(string source, string target, long offset, Action done, Action dropped)
        {
            new Thread(() =>
            {
                try
                {
                    Thread.Sleep(ChunkMillis);
                    using (var input = File.OpenRead(source))
                    using (var output = new FileStream(target, FileMode.OpenOrCreate, FileAccess.Write))
                    {
                        Total = input.Length;
                        Transferred = Math.Min(offset, Total);
                        input.Position = Transferred;
                        output.SetLength(Transferred);
                        output.Position = Transferred;
                        var buffer = new byte[ChunkSize];
                        while (true)
                        {
                            lock (gate)
                            {
                                while (paused && !cancelled)
                                    Monitor.Wait(gate);
                                if (cancelled)
                                    break;
                            }
                            // While offline, the transfer waits here with no limit; the real
                            // client gives up after its maximum retry time and the task fails.
                            Store.WaitOnline();
                            int read = input.Read(buffer, 0, buffer.Length);
                            if (read == 0)
                                break;
                            output.Write(buffer, 0, read);
                            output.Flush();
                            lock (gate)
                            {
                                Transferred += read;
                                if (!paused && !cancelled)
                                    Report(true);
                            }
                            Thread.Sleep(ChunkMillis);
                        }
                    }
                    if (cancelled)
                    {
                        dropped?.Invoke();
                        // A cancelled task fails with a plain Java exception here, whereas the
                        // real one fails with a StorageException whose code marks it as cancelled.
                        Finish(null, new Java.Lang.Exception("The operation was cancelled."));
                        return;
                    }
                    done?.Invoke();
                    Finish(Snapshot(), null);
                }
                catch (Exception e)
                {
                    Finish(null, new Java.Lang.Exception(e.Message));
                }
            }) { IsBackground = true, Name = "firebase-storage" }.Start();
        }

        private void Report(bool progress)
        {
            Java.Lang.Object snapshot = Snapshot();
            Store.Post(() =>
            {
                List<IOnProgressListener> progressList;
                List<IOnPausedListener> pausedList;
                lock (gate)
                {
                    progressList = progress ? new List<IOnProgressListener>(progressListeners) : new List<IOnProgressListener>();
                    pausedList = progress ? new List<IOnPausedListener>() : new List<IOnPausedListener>(pausedListeners);
                }
                foreach (IOnProgressListener listener in progressList)
                    listener.OnProgress(snapshot);
                foreach (IOnPausedListener listener in pausedList)
                    listener.OnPaused(snapshot);
            });
        }
    }

    public partial class UploadTask : StorageTask
    {
        private readonly Uri session;

        internal UploadTask(Uri session) { this.session = session; }

        internal override Java.Lang.Object Snapshot() => new TaskSnapshot { BytesTransferred = Transferred, TotalByteCount = Total, UploadSessionUri = session };

        public partial class TaskSnapshot : Java.Lang.Object
        {
            public long BytesTransferred { get; internal set; }

            public long TotalByteCount { get; internal set; }

            /// <summary>Give it to PutFile to go on with this upload after a restart.</summary>
            public Uri UploadSessionUri { get; internal set; }
        }
    }

    public partial class FileDownloadTask : StorageTask
    {
        internal override Java.Lang.Object Snapshot() => new TaskSnapshot { BytesTransferred = Transferred, TotalByteCount = Total };

        public partial class TaskSnapshot : Java.Lang.Object
        {
            public long BytesTransferred { get; internal set; }

            public long TotalByteCount { get; internal set; }
        }
    }
}
