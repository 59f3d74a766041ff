// Stand-in for Firebase.Auth: anonymous sign-in. The uid is kept under $HOME, so the device stays
// signed in as the same user across restarts, as the real client does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Firebase.Auth
{
    public partial class FirebaseUser : Java.Lang.Object
    {
        internal FirebaseUser(string uid) { Uid = uid; }

        public string Uid { get; }
    }

    public partial class FirebaseAuth : Java.Lang.Object
    {
        private static readonly Lazy<FirebaseAuth> instance = new Lazy<FirebaseAuth>(() => new FirebaseAuth());
        private readonly List<IAuthStateListener> listeners = new List<IAuthStateListener>();
        private FirebaseUser user;

        private FirebaseAuth()
        {
            string file = Store.DeviceFile("uid");
            if (File.Exists(file))
                user = new FirebaseUser(File.ReadAllText(file).Trim());
        }

        public interface IAuthStateListener
        {
            void OnAuthStateChanged(FirebaseAuth auth);
        }

        public static FirebaseAuth GetInstance(FirebaseApp app) => instance.Value;

        public FirebaseUser CurrentUser
        {
            get { lock (listeners) return user; }
        }

        public string Uid => CurrentUser?.Uid;

        /// <summary>Called on the main thread whenever the signed-in user changes.</summary>
        public void AddAuthStateListener(IAuthStateListener listener)
        {
            lock (listeners)
                listeners.Add(listener);
        }

        public void RemoveAuthStateListener(IAuthStateListener listener)
        {
            lock (listeners)
                listeners.Remove(listener);
        }

        /// <summary>Signs in as a new anonymous user with a fresh uid; a device already signed in stays that user.</summary>
        public Android.Gms.Tasks.Task SignInAnonymously()
        {
            var task = new Android.Gms.Tasks.Task();
            List<IAuthStateListener> changed = new List<IAuthStateListener>();
            lock (listeners)
            {
                if (user == null)
                {
                    const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
                    string uid = new string(Enumerable.Range(0, 28).Select(i => chars[Random.Shared.Next(chars.Length)]).ToArray());
                    File.WriteAllText(Store.DeviceFile("uid"), uid);
                    user = new FirebaseUser(uid);
                    changed.AddRange(listeners);
                }
            }
            foreach (IAuthStateListener listener in changed)
                Store.Post(() => listener.OnAuthStateChanged(this));
            task.Finish(user, null);
            return task;
        }
    }
}
