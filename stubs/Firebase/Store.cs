// Stand-in for the Firebase servers: the database tree (one JSON file) and the stored files live in
// the folder named by GHOST_FIREBASE_DIR (default /tmp/ghost-firebase), shared by every process of
// the app on this machine. Writers take a cross-process file lock; one worker thread per process runs
// the database calls in order and, after each and every 150 ms, polls the tree for the child listeners.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Firebase
{
    internal static partial class Store
    {
        private static readonly BlockingCollection<Action> calls = new BlockingCollection<Action>();
        private static readonly Lazy<Thread> worker = new Lazy<Thread>(() =>
        {
            var thread = new Thread(Loop) { IsBackground = true, Name = "firebase" };
            thread.Start();
            return thread;
        });

        internal static string Dir
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GHOST_FIREBASE_DIR");
                return string.IsNullOrEmpty(dir) ? "/tmp/ghost-firebase" : dir;
            }
        }

        private static string TreeFile => Path.Combine(Dir, "database.json");

        /// <summary>The device's own folder ($HOME) for what the client keeps (sign-in, token).</summary>
        internal static string DeviceFile(string name)
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".firebase");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        internal static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        /// <summary>Like the real client, nothing reaches the server while the device is offline.</summary>
        internal static void WaitOnline()
        {
            while (!Stubs.Device.Online)
                Thread.Sleep(100);
        }

        internal static void Post(Action action) => new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(action);

        internal static void Enqueue(Action call)
        {
            _ = worker.Value;
            calls.Add(call);
        }

        internal static JObject Read()
        {
            string file = TreeFile;
            return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
        }

        /// <summary>Changes the tree under the store's lock; the change gets the store's time in ms.</summary>
        internal static void Change(Action<JObject, long> change)
        {
            using (Lock())
            {
                JObject tree = Read();
                change(tree, Now);
                string temp = TreeFile + "." + Environment.ProcessId + ".tmp";
                File.WriteAllText(temp, tree.ToString(Newtonsoft.Json.Formatting.None));
                File.Move(temp, TreeFile, true);
            }
        }

        private static FileStream Lock()
        {
            Directory.CreateDirectory(Dir);
            while (true)
            {
                try
                {
                    return new FileStream(Path.Combine(Dir, "database.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException)
                {
                    Thread.Sleep(10);
                }
            }
        }

        private static void Loop()
        {
            while (true)
            {
                calls.TryTake(out Action call, 150);
                WaitOnline();
                try
                {
                    call?.Invoke();
                    Database.DatabaseReference.Poll(Read());
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("firebase: " + e.Message);
                }
            }
        }
    }
}
