/*
 * Wraps Firebase Realtime Database and Storage for one conversation between two IDs, the signed-in
 * user and a peer. Data written for the other side goes under the peer's tree, and reads, listens
 * and deletes use the user's own tree. So two instances with swapped IDs meet at the same nodes.
 * Listeners report results through caller-supplied delegates, and ongoing child listeners are kept
 * so Clear can release them. Every public method catches and drops exceptions. When that happens,
 * the caller gets null or simply no callback.
 */
using System;
using System.Collections.Generic;

using Android.Net;
using Android.Gms.Tasks;

using Firebase;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Storage;
using Ghost.Shared.Util;

using Task = Android.Gms.Tasks.Task;
using Uri = Android.Net.Uri;

namespace Ghost.Droid.Core
{
    public class FireBase
    {

        /// <summary>
        /// Own ID; it is the key under users/ and the first segment of the private/ paths this side
        /// reads.
        /// </summary>
        private readonly string user;

        /// <summary>
        /// The other side's ID; it starts empty with the one-argument constructor, so SetPeer must
        /// be called before any method that builds a path from it.
        /// </summary>
        private string peer;

        /// <summary>
        /// Holds only the ongoing child listeners from ReadPeer and ReadRow; single-value reads
        /// detach by themselves after one event and are not kept.
        /// </summary>
        private List<EventListenerKeeper> listenerList = new List<EventListenerKeeper>();

        public FireBase(string user)
        {
            this.user = user;
            this.peer = string.Empty;
        }

        public FireBase(string user, string peer)
        {
            this.user = user;
            this.peer = peer;
        }

        public void SetPeer(string peer)
        {
            this.peer = peer;
        }

        /// <summary>
        /// Calls Clear on every kept reference/listener pair, then empties the list so a second
        /// Clear does nothing.
        /// </summary>
        public void Clear()
        {
            foreach(EventListenerKeeper listen in listenerList)
            {
                listen.Clear();
            }
            listenerList.Clear();
        }

        public string Peer()
        {
            return peer;
        }

        #region AUTH

        /// <summary>
        /// Reports through authEvent once an anonymous sign-in exists; with no user yet, the
        /// callback may first get false, because an auth state listener is also called when it is
        /// registered, and then true after sign-in.
        /// </summary>
        public void Auth(Action<bool> authEvent)
        {
            try
            {
                FirebaseAuth instance = FirebaseAuth.GetInstance(FirebaseApp.Instance);

                // An existing session answers at once, without registering a listener or signing
                // in again.
                if(instance.CurrentUser != null)
                {
                    authEvent?.Invoke(true);
                    return;
                }

                // The listener is added before sign-in starts so the state change from
                // SignInAnonymously is not missed. It removes itself once it reports a signed-in
                // user, so listeners from earlier calls do not pile up.
                AuthStateListener listener = new AuthStateListener(authEvent);
                instance.AddAuthStateListener(listener);
                // The completion listener is empty; success or failure reaches the caller only
                // through the auth state listener.
                instance.SignInAnonymously().AddOnCompleteListener(new CompleteListener());
            }
            catch(Exception) { }

        }

        #endregion

        #region USER

        /// <summary>
        /// Stores the server's current time in users/{user}/logged; ServerValue.Timestamp is a
        /// placeholder the server replaces with its own clock in milliseconds.
        /// </summary>
        public void WriteLogged(Action<bool> writeEvent)
        {
            try
            {
                string path = "users/" + user;

                var post = new Dictionary<string, Java.Lang.Object>() {
                    { "logged", ServerValue.Timestamp }
                };

                DatabaseReference reference = CreateDatabse(path);
                WriteCompleteListener listener = new WriteCompleteListener(writeEvent);
                // UpdateChildren merges only the listed children, so token, uid and peer under the
                // same node are left as they are.
                reference.UpdateChildren(post, listener);

            }
            catch(Exception) { }

        }

        /// <summary>
        /// Saves token under users/{user}/token by the same merge, without touching the node's
        /// other children.
        /// </summary>
        public void WriteToken(string token, Action<bool> writeEvent)
        {
            try
            {
                string path = "users/" + user;

                var post = new Dictionary<string, Java.Lang.Object>() {
                    { "token", token }
                };

                DatabaseReference reference = CreateDatabse(path);
                WriteCompleteListener listener = new WriteCompleteListener(writeEvent);
                reference.UpdateChildren(post, listener);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Copies the Firebase Auth UID into users/{user}/uid, so it needs Auth to have finished
        /// first.
        /// </summary>
        public void WriteUID(Action<bool> writeEvent)
        {
            try
            {
                FirebaseAuth instance = FirebaseAuth.GetInstance(FirebaseApp.Instance);
                // With no signed-in user the method returns without writing and without calling
                // writeEvent.
                if(instance.CurrentUser == null)
                {
                    return;
                }

                string path = "users/" + user;

                var post = new Dictionary<string, Java.Lang.Object>() {
                    {"uid", instance.Uid }
                };

                DatabaseReference reference = CreateDatabse(path);
                WriteCompleteListener listener = new WriteCompleteListener(writeEvent);
                reference.UpdateChildren(post, listener);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Reads users/{user}/logged once; changeDataEvent gets the snapshot, whose value is null
        /// if nothing was ever written there.
        /// </summary>
        public void ReadLogged(Action<DataSnapshot> changeDataEvent, Action<DatabaseError> cancelledEvent)
        {
            try
            {
                string path = "users/" + user + "/logged";

                DatabaseReference reference = CreateDatabse(path);
                ReadEventListener listener = new ReadEventListener(changeDataEvent, cancelledEvent);
                reference.AddListenerForSingleValueEvent(listener);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Posts a notice into the peer's inbox, users/{peer}/peer, naming this user as sender, and
        /// returns the new child key or null if building the write threw.
        /// </summary>
        public string WritePeer(string type, string contents, Action<bool> writeEvent)
        {
            try
            {
                string path = "users/" + peer + "/peer";

                var post = new Dictionary<string, Java.Lang.Object>() {
                    {"user", user },
                    {"type", type },
                    {"contents", contents },
                    {"timestamp", ServerValue.Timestamp }
                };

                DatabaseReference reference = CreateDatabse(path);
                // Push makes a unique, time-ordered key on the device, so the key is known before
                // anything reaches the server.
                DatabaseReference useReference = reference.Push();
                String peerKey = useReference.Key;
          
                WriteCompleteListener listener = new WriteCompleteListener(writeEvent);
                useReference.UpdateChildren(post, listener);

                // The key is returned right away; writeEvent later tells whether the write
                // succeeded.
                return peerKey;
            }
            catch (Exception) { }

            return null;
        }

        /// <summary>
        /// Listens on this user's own inbox, users/{user}/peer, which other instances fill through
        /// WritePeer; existing entries arrive as adds first, then live changes follow.
        /// </summary>
        public void ReadPeer(Action<DataSnapshot> addChildEvent, Action<DataSnapshot> changeChildEvent, Action<DataSnapshot> removeChildEvent, Action<DatabaseError> cancelledEvent)
        {
            try
            {
                string path = "users/" + user + "/peer";

                DatabaseReference reference = CreateDatabse(path);
                ChildEventListener listener = new ChildEventListener(addChildEvent, changeChildEvent, removeChildEvent, cancelledEvent);
                reference.AddChildEventListener(listener);
                // Kept so Clear can release it; calling ReadPeer twice attaches two listeners and
                // every event is then reported twice.
                listenerList.Add(new EventListenerKeeper(reference, listener));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Deletes one notice posted to this user, by the key ReadPeer reported; a key that no
        /// longer exists still completes without error.
        /// </summary>
        public void RemovePeer(string peerKey, Action<bool> removeEvent)
        {
            try
            {
                string path = "users/" + user + "/peer";
                DatabaseReference reference = CreateDatabse(path);

                RemoveCompleteListener listener = new RemoveCompleteListener(removeEvent);
                reference.Child(peerKey).RemoveValue(listener);
            }
            catch (Exception) { }
        }

        #endregion

        #region ROW

        /// <summary>
        /// Appends a row for the peer to read: with user "a" and peer "b" it writes
        /// private/b/a/{pushKey}, which the instance with user "b" and peer "a" watches through
        /// ReadRow.
        /// </summary>
        public string WriteRow(string type, string key, string contents, Action<string, bool> writeEvent)
        {
            try
            {
                string path = "private/" + peer + "/" + user;

                DatabaseReference reference = CreateDatabse(path);

                var post = new Dictionary<string, Java.Lang.Object>() { 
                    {"key", key }, 
                    {"type", type }, 
                    {"contents", contents },
                    {"timestamp", ServerValue.Timestamp} 
                };

                DatabaseReference useReference = reference.Push();
                string rowKey = useReference.Key;


                WriteRowCompleteListener listener = new WriteRowCompleteListener(rowKey, writeEvent);
                useReference.UpdateChildren(post, listener);
                // Returns the pushed key, or null if an exception was thrown before this point.
                return rowKey;
            }
            catch(Exception e) { }
            return null;
        }

        /// <summary>
        /// Writes to a row key the caller already has, under the same private/{peer}/{user} path;
        /// UpdateChildren replaces the four fields there, or creates the row if the key is absent.
        /// </summary>
        public string WriteRow(string rowKey, string type, string key, string contents, Action<string, bool> writeEvent)
        {
            try
            {
                string path = "private/" + peer + "/" + user;

                DatabaseReference reference = CreateDatabse(path);

                var post = new Dictionary<string, Java.Lang.Object>() {
                    {"key", key },
                    {"type", type },
                    {"contents", contents },
                    {"timestamp", ServerValue.Timestamp}
                };

                // Child addresses the given key directly instead of creating a new one with Push.
                DatabaseReference useReference = reference.Child(rowKey);
                WriteRowCompleteListener listener = new WriteRowCompleteListener(rowKey, writeEvent);
                useReference.UpdateChildren(post, listener);

                return rowKey;
            }
            catch(Exception e) { }
            return null;
        }

        /// <summary>
        /// Both Ack and Syn create a new row exactly as the first WriteRow overload does; the type
        /// argument is what tells rows apart.
        /// </summary>
        public string WriteRowAck(string type, string key, string contents, Action<string, bool> writeEvent)
        {
            return WriteRow(type, key, contents, writeEvent);
        }

        public string WriteRowSyn(string type, string key, string contents, Action<string, bool> writeEvent)
        {
            return WriteRow(type, key, contents, writeEvent);
        }

        /// <summary>
        /// Fetches the whole received conversation, private/{user}/{peer}, in one snapshot and does
        /// not stay attached.
        /// </summary>
        public void ReadRowBulK(Action<DataSnapshot> addValueEvent, Action<DatabaseError> cancelledEvent)
        {
            try
            {
                string path = "private/" + user + "/" + peer;

                DatabaseReference reference = CreateDatabse(path);
                ValueEventListener listener = new ValueEventListener(addValueEvent, cancelledEvent);
                reference.AddListenerForSingleValueEvent(listener);
            }
            catch(Exception) { }
        }

        /// <summary>
        /// Watches private/{user}/{peer}, where the peer's WriteRow calls land; existing rows are
        /// first reported as adds, then later changes and removals arrive.
        /// </summary>
        public void ReadRow(Action<DataSnapshot> addChildEvent, Action<DataSnapshot> changeChildEvent, Action<DataSnapshot> removeChildEvent, Action<DatabaseError> cancelledEvent)
        {
            try
            {
                string path = "private/" + user + "/" + peer;
                DatabaseReference reference = CreateDatabse(path);

                ChildEventListener listener = new ChildEventListener(addChildEvent, changeChildEvent, removeChildEvent, cancelledEvent);
                reference.AddChildEventListener(listener);
                listenerList.Add(new EventListenerKeeper(reference, listener));
            }
            catch(Exception) { }
        }

        /// <summary>
        /// Deletes one received row by key from this user's side; the peer's copy of what it sent
        /// lives under the peer's own path and is not touched.
        /// </summary>
        public void RemoveRow(string rowKey, Action<bool> removeEvent)
        {
            try
            {
                string path = "private/" + user + "/" + peer;
                DatabaseReference reference = CreateDatabse(path);

                RemoveCompleteListener listener = new RemoveCompleteListener(removeEvent);
                reference.Child(rowKey).RemoveValue(listener);
            }
            catch(Exception) { }
        }

        /// <summary>
        /// Removes the whole private/{user}/{peer} node, so every row received from this peer goes
        /// in one operation.
        /// </summary>
        public void RemoveAllRow(Action<bool> removeEvent)
        {
            try
            {
                string path = "private/" + user + "/" + peer;
                DatabaseReference reference = CreateDatabse(path);

                RemoveCompleteListener listener = new RemoveCompleteListener(removeEvent);
                reference.RemoveValue(listener);
            }
            catch (Exception) { }
        }
        #endregion

        #region FILE

        /// <summary>
        /// Uploads a local file to Storage at private/{peer}/{user}/{file name}, mirroring the
        /// WriteRow layout, and returns the task so the caller can pause, resume or cancel it.
        /// </summary>
        public UploadTask Upload(Uri uri, Uri sessionUri, Action<UploadTask.TaskSnapshot> progressEvent, Action<UploadTask.TaskSnapshot> successEvent, Action<UploadTask.TaskSnapshot> pausedEvent, Action failureEvent)
        {
            try
            {
                string path = "private/" + peer + "/" + user;

                StorageReference reference = CreateStorage(path);

                // Custom metadata holds the time when the upload started, as text.
                StorageMetadata metaData = new StorageMetadata.Builder()
                                          .SetCustomMetadata("timestamp", TimeStamp.GetInstance().Current().ToString())
                                          .Build();

                Java.IO.File sendFile = new Java.IO.File(uri.Path);

                // A missing local file returns null without calling any callback, including
                // failureEvent.
                if(sendFile.Exists() == false)
                {
                    return null;
                }

                UploadTask task = null;

                // A non-null sessionUri continues an earlier resumable upload session instead of
                // starting a new one.
                if(sessionUri != null)
                {
                    // The object is named after the file, not a row key, so the receiver has to
                    // learn that name to download it.
                    task = reference.Child(sendFile.Name).PutFile(uri, metaData, sessionUri);
                }
                else
                {
                    task = reference.Child(sendFile.Name).PutFile(uri, metaData);
                }

                // Listeners are added after PutFile has returned; the task keeps the outcome, so a
                // listener added late still hears of success or failure.
                task.AddOnProgressListener(new UploadProgressListener(progressEvent));
                task.AddOnPausedListener(new UploadPausedListener(pausedEvent));
                task.AddOnSuccessListener(new UploadSuccessListener(successEvent));
                task.AddOnFailureListener(new FailureListener(failureEvent));
                task.AddOnCompleteListener(new CompleteListener());

                return task;
            }
            catch(Exception) { }
            return null;

        }

        /// <summary>
        /// Downloads private/{user}/{peer}/{rowKey} into the file at uri's path, so rowKey must
        /// equal the name the sender's Upload used.
        /// </summary>
        public FileDownloadTask Download(string rowKey, Uri uri, Action<FileDownloadTask.TaskSnapshot> progressEvent, Action<FileDownloadTask.TaskSnapshot> successEvent, Action<FileDownloadTask.TaskSnapshot> pausedEvent, Action failureEvent)
        {
            try
            {
                string path = "private/" + user + "/" + peer;

                StorageReference reference = CreateStorage(path);

                Java.IO.File file = new Java.IO.File(uri.Path);
                // Mkdirs creates the missing parent folders and the target path itself as a
                // folder; the next step deletes that entry, or an earlier file, so that
                // CreateNewFile leaves an empty file for GetFile to fill.
                file.Mkdirs();

                if(file.Exists() == true)
                {
                    file.Delete();
                }
        
                file.CreateNewFile();

                FileDownloadTask task = reference.Child(rowKey).GetFile(file);

                task.AddOnProgressListener(new DownloadProgressListener(progressEvent));
                task.AddOnPausedListener(new DownloadPausedListener(pausedEvent));
                task.AddOnSuccessListener(new DownloadSuccessListener(successEvent));
                task.AddOnFailureListener(new FailureListener(failureEvent));
                task.AddOnCompleteListener(new CompleteListener());

                return task;
            }
            catch (Exception e) { }
            return null;

        }

        /// <summary>
        /// Deletes the received object private/{user}/{peer}/{rowKey} from Storage and returns the
        /// task, or null if starting it threw.
        /// </summary>
        public Task Delete(string rowKey, Action successEvent, Action failureEvent)
        {
            try
            {
                string path = "private/" + user + "/" + peer;

                StorageReference reference = CreateStorage(path);
                Task task = reference.Child(rowKey).Delete();

                task.AddOnSuccessListener(new DeleteSuccessListener(successEvent));
                task.AddOnFailureListener(new FailureListener(failureEvent));
                task.AddOnCompleteListener(new CompleteListener());
                return task;
            }
            catch (Exception) { }
            return null;
        }

        #endregion

        #region MANAGER

        /// <summary>
        /// Each call asks for the default app's database instance and returns a reference to the
        /// path; nothing is cached.
        /// </summary>
        private DatabaseReference CreateDatabse(string path)
        {
            return FirebaseDatabase.GetInstance(FirebaseApp.Instance).GetReference(path);
        }

        private StorageReference CreateStorage(string path)
        {
            return FirebaseStorage.GetInstance(FirebaseApp.Instance).GetReference(path);
        }

        #endregion

        #region LISTENER


        /// <summary>
        /// Reports true to removeEvent when removal succeeded and false when the server returned an
        /// error.
        /// </summary>
        private class RemoveCompleteListener : Java.Lang.Object, DatabaseReference.ICompletionListener
        {
            private readonly Action<bool> removeEvent;

            public RemoveCompleteListener(Action<bool> removeEvent)
            {
                this.removeEvent = removeEvent;
            }

            public void OnComplete(DatabaseError error, DatabaseReference @ref)
            {

                if (error != null)
                {
                    removeEvent?.Invoke(false);
                    return;
                }

                removeEvent?.Invoke(true);
            }
        }

        /// <summary>
        /// Forwards a single-value read; the snapshot or error goes to the caller without change.
        /// </summary>
        private class ReadEventListener : Java.Lang.Object, IValueEventListener
        {

            private readonly Action<DataSnapshot> changeDataEvent;

            private readonly Action<DatabaseError> cancelledEvent;

            public ReadEventListener(Action<DataSnapshot> changeDataEvent, Action<DatabaseError> cancelledEvent)
            {
                this.changeDataEvent = changeDataEvent;
                this.cancelledEvent = cancelledEvent;
            }

            public void OnCancelled(DatabaseError error)
            {
                cancelledEvent?.Invoke(error);
            }

            public void OnDataChange(DataSnapshot snapshot)
            {
                changeDataEvent?.Invoke(snapshot);
            }
        }

        /// <summary>
        /// Turns a database write completion into a bool: false when there is a DatabaseError,
        /// otherwise true.
        /// </summary>
        private class WriteCompleteListener : Java.Lang.Object, DatabaseReference.ICompletionListener
        {
            private readonly Action<bool> writeEvent;

            public WriteCompleteListener(Action<bool> writeEvent)
            {
                this.writeEvent = writeEvent;
            }

            public void OnComplete(DatabaseError error, DatabaseReference @ref)
            {

                if(error != null)
                {
                    writeEvent?.Invoke(false);
                    return;
                }

                writeEvent?.Invoke(true);
            }
        }

        /// <summary>
        /// Carries the row key into the callback, so a caller with several writes in flight can
        /// tell which one finished.
        /// </summary>
        private class WriteRowCompleteListener : Java.Lang.Object, DatabaseReference.ICompletionListener
        {
            private readonly Action<string, bool> writeEvent;

            private readonly string rowKey;

            public WriteRowCompleteListener(string rowKey, Action<string, bool> writeEvent)
            {
                this.writeEvent = writeEvent;
                this.rowKey = rowKey;
            }

            public void OnComplete(DatabaseError error, DatabaseReference @ref)
            {

                if(error != null)
                {
                    writeEvent?.Invoke(rowKey, false);
                    return;
                }
                writeEvent?.Invoke(rowKey, true);
            }
        }

        /// <summary>
        /// Gives false for each state change without a user and true once a user is present.
        /// </summary>
        private class AuthStateListener : Java.Lang.Object, FirebaseAuth.IAuthStateListener
        {
            private readonly Action<bool> authEvent;
            
            public AuthStateListener(Action<bool> authEvent)
            {
                this.authEvent = authEvent;
            }

            public void OnAuthStateChanged(FirebaseAuth auth)
            {
                if(auth.CurrentUser != null)
                {
                    // Detaching before the callback means later sign-outs or sign-ins no longer
                    // reach this authEvent.
                    auth.RemoveAuthStateListener(this);
                    authEvent?.Invoke(true);
                    return;
                }

                authEvent?.Invoke(false);
            }
        }

        /// <summary>
        /// Satisfies the task APIs with a completion listener that does nothing; results go through
        /// the other listeners.
        /// </summary>
        private class CompleteListener : Java.Lang.Object, IOnCompleteListener
        {
            public void OnComplete(global::Android.Gms.Tasks.Task task)
            {
            
            }
        }
 
        /// <summary>
        /// Maps add, change and remove child events onto three delegates; moves are only logged,
        /// because no ordering query is used here.
        /// </summary>
        private class ChildEventListener : Java.Lang.Object, IChildEventListener
        {


            private readonly Action<DataSnapshot> addChildEvent;

            private readonly Action<DataSnapshot> changeChildEvent;

            private readonly Action<DataSnapshot> removeChildEvent;

            private readonly Action<DatabaseError> cancelledEvent;

            public ChildEventListener(Action<DataSnapshot> addChildEvent, Action<DataSnapshot> changeChildEvent, Action<DataSnapshot> removeChildEvent, Action<DatabaseError> cancelledEvent)
            {
                this.addChildEvent = addChildEvent;
                this.changeChildEvent = changeChildEvent;
                this.removeChildEvent = removeChildEvent;
                this.cancelledEvent = cancelledEvent;
            }

            public void OnCancelled(DatabaseError error)
            {
                cancelledEvent?.Invoke(error);
            }

            public void OnChildAdded(DataSnapshot snapshot, string previousChildName)
            {
                addChildEvent?.Invoke(snapshot);
            }

            public void OnChildChanged(DataSnapshot snapshot, string previousChildName)
            {
                changeChildEvent?.Invoke(snapshot);
            }

            public void OnChildMoved(DataSnapshot snapshot, string previousChildName)
            {
                Logger.Error("ChildEventListener", "Moved", snapshot.Key);
            }

            public void OnChildRemoved(DataSnapshot snapshot)
            {
                removeChildEvent?.Invoke(snapshot);
            }
        }

        private class UploadProgressListener : Java.Lang.Object, IOnProgressListener
        {
            private readonly Action<UploadTask.TaskSnapshot> progressEvent;

            public UploadProgressListener(Action<UploadTask.TaskSnapshot> progressEvent)
            {
                this.progressEvent = progressEvent;
            }

            /// <summary>
            /// Storage passes the snapshot as a plain Java object; the cast works because this
            /// listener is only added to an UploadTask.
            /// </summary>
            public void OnProgress(Java.Lang.Object snapshot)
            {
                progressEvent?.Invoke((UploadTask.TaskSnapshot)snapshot);
            }
        }

        private class UploadPausedListener : Java.Lang.Object, IOnPausedListener
        {
            private readonly Action<UploadTask.TaskSnapshot> pausedEvent;

            public UploadPausedListener(Action<UploadTask.TaskSnapshot> pausedEvent)
            {
                this.pausedEvent = pausedEvent;
            }

            public void OnPaused(Java.Lang.Object snapshot)
            {
                pausedEvent?.Invoke((UploadTask.TaskSnapshot)snapshot);
            }
        }

        private class UploadSuccessListener : Java.Lang.Object, IOnSuccessListener
        {
            private readonly Action<UploadTask.TaskSnapshot> successEvent;

            public UploadSuccessListener(Action<UploadTask.TaskSnapshot> successEvent)
            {
                this.successEvent = successEvent;
            }

            public void OnSuccess(Java.Lang.Object result)
            {
                successEvent?.Invoke((UploadTask.TaskSnapshot)result);
            }
        }

        private class DownloadProgressListener : Java.Lang.Object, IOnProgressListener
        {
            private readonly Action<FileDownloadTask.TaskSnapshot> progressEvent;

            public DownloadProgressListener(Action<FileDownloadTask.TaskSnapshot> progressEvent)
            {
                this.progressEvent = progressEvent;
            }

            /// <summary>
            /// The same cast as for uploads, safe because this listener is only added to a
            /// FileDownloadTask.
            /// </summary>
            public void OnProgress(Java.Lang.Object snapshot)
            {
                progressEvent?.Invoke((FileDownloadTask.TaskSnapshot)snapshot);
            }
        }

        private class DownloadPausedListener : Java.Lang.Object, IOnPausedListener
        {
            private readonly Action<FileDownloadTask.TaskSnapshot> pausedEvent;

            public DownloadPausedListener(Action<FileDownloadTask.TaskSnapshot> pausedEvent)
            {
                this.pausedEvent = pausedEvent;
            }

            public void OnPaused(Java.Lang.Object snapshot)
            {
                pausedEvent?.Invoke((FileDownloadTask.TaskSnapshot)snapshot);
            }
        }

        private class DownloadSuccessListener : Java.Lang.Object, IOnSuccessListener
        {
            private readonly Action<FileDownloadTask.TaskSnapshot> successEvent;

            public DownloadSuccessListener(Action<FileDownloadTask.TaskSnapshot> successEvent)
            {
                this.successEvent = successEvent;
            }

            public void OnSuccess(Java.Lang.Object result)
            {
                successEvent?.Invoke((FileDownloadTask.TaskSnapshot)result);
            }
        }

        /// <summary>
        /// Drops the task's result and only signals that the delete succeeded.
        /// </summary>
        private class DeleteSuccessListener : Java.Lang.Object, IOnSuccessListener
        {
            private readonly Action successEvent;

            public DeleteSuccessListener(Action successEvent)
            {
                this.successEvent = successEvent;
            }

            public void OnSuccess(Java.Lang.Object result)
            {
                successEvent?.Invoke();
            }
        }

        /// <summary>
        /// Logs the exception message when there is one, then calls failureEvent with no details.
        /// </summary>
        private class FailureListener : Java.Lang.Object, IOnFailureListener
        {
            private readonly Action failureEvent;

            public FailureListener(Action failureEvent)
            {
                this.failureEvent = failureEvent;
            }

            public void OnFailure(Java.Lang.Exception e)
            {
                if(e != null)
                {
                    Logger.Write(e.Message);
                }

                failureEvent?.Invoke();
            }
        }

        /// <summary>
        /// Works like ReadEventListener and is used for the bulk row read.
        /// </summary>
        private class ValueEventListener : Java.Lang.Object, IValueEventListener
        {
            private readonly Action<DataSnapshot> changedEvent;
            private readonly Action<DatabaseError> cancelledEvent;

            public ValueEventListener(Action<DataSnapshot> changedEvent, Action<DatabaseError> cancelledEvent)
            {
                this.changedEvent = changedEvent;
                this.cancelledEvent = cancelledEvent;
            }

            public void OnCancelled(DatabaseError error)
            {
                cancelledEvent?.Invoke(error);
            }

            public void OnDataChange(DataSnapshot snapshot)
            {
                changedEvent?.Invoke(snapshot);
            }
        }

        #endregion
    }
}
