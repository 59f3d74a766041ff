/*
 * Keeps one peer's rows (text messages and file transfers) in an in-memory list, reconciled with
 * the local store and a remote Firebase queue. Init loads local rows first. After sign-in
 * succeeds, ReadRow takes one bulk snapshot, deletes the remote copies, processes it through
 * ProcessBatch, and then subscribes to later additions and changes through Process. Incoming
 * entries are decrypted with the peer's private key: content entries become rows, and action
 * entries move an existing row's state and are acknowledged. Outgoing text and file metadata are
 * encrypted with the peer's public key. Every state change goes through IsUpdatableState, and
 * listeners hear about changes through the public delegate fields.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Firebase.Database;
using Java.Util;

using Ghost.Droid.Core;
using Ghost.Shared.Util;

namespace Ghost.Shared.Core
{
    /// <summary>
    /// Callers must call Init before rows arrive, and Destroy to clear both the remote and local
    /// data for the peer.
    /// </summary>
    public class RowBroker
    {
        /// <summary>
        /// Listeners are plain delegate fields invoked with ?., so an unset field just skips that
        /// notification. SetEvent carries the whole list from Resume(), and AddBulkEvent carries
        /// only the rows newly added by one batch.
        /// </summary>
        public Action<List<Row>> SetEvent;
        public Action<List<Row>> AddBulkEvent;
        public Action<Row> AddEvent;
        public Action<Row> UpdateEvent;
        public Action<Row> RemoveEvent;
        /// <summary>
        /// The float is progress.Percent() from an upload handler's compress stage; TransferEvent
        /// gets the same value during upload or download transfer.
        /// </summary>
        public Action<Row, float> CompressEvent;
        public Action<Row, float> TransferEvent;
        /// <summary>
        /// Receives the decrypted action payload, which is the key of the row the action targets,
        /// together with the parsed action.
        /// </summary>
        public Action<string, RowActionType.ActionEnum> UserActionEvent;
        /// <summary>
        /// Carries either errorCodeBegin plus an offset or a code passed through unchanged from a
        /// transfer handler's error callback.
        /// </summary>
        public Action<int> ErrorEvent;

        /// <summary>
        /// Error codes raised by this class are offsets from this base, 2000 through 2018; handler
        /// callbacks pass their own codes through unchanged.
        /// </summary>
        private readonly int errorCodeBegin = 2000;

        /// <summary>
        /// Every remote read, write, delete and storage call goes through this instance, which is
        /// built for this user and peer.
        /// </summary>
        private readonly FireBase fireBase;
        private readonly Peer peer;
        /// <summary>
        /// Set before sign-in completes, so overlapping Init calls do nothing; it is cleared again
        /// only when sign-in fails.
        /// </summary>
        private bool isInit = false;
        /// <summary>
        /// In-memory view of the peer's rows. Removal and state changes also flush to the row's own
        /// storage through Row.Flush.
        /// </summary>
        private readonly RowList rowList = new RowList();
        /// <summary>
        /// Handlers are added on creation or read-back, and GetTransferHander searches them by row
        /// ID before restoring one.
        /// </summary>
        private readonly List<ITransferHandler> transferHandlerList = new List<ITransferHandler>();

        private readonly string title = "RowBroker";

        /// <summary>
        /// peer must be non-null here because its PeerID is read for the Firebase instance, even
        /// though later methods still guard against a null peer.
        /// </summary>
        public RowBroker(string user, Peer peer)
        {
            fireBase = new FireBase(user, peer.PeerID);
            this.peer = peer;
        }

        /// <summary>
        /// Calling this again does nothing unless sign-in failed, which raises an error. Local rows
        /// are loaded before authentication so the list is populated even when auth fails or is slow.
        /// </summary>
        public void Init()
        {
            if (isInit)
                return;

            // InitReadFromLocal runs synchronously before Auth, so rowList is filled before any
            // remote callback can add to it.
            isInit = true;
            InitReadFromLocal();

            // On success ReadRow starts the bulk read, which in turn starts the change
            // subscription; nothing remote is read before sign-in.
            fireBase.Auth(authSuccess =>
            {
                Logger.Info(title, "Auth : " + authSuccess.ToString());
                if (!authSuccess)
                {
                    // Clearing the flag lets a later Init retry, which also reloads local rows
                    // through rowList.Set.
                    isInit = false;
                    ErrorEvent?.Invoke(errorCodeBegin + 18);
                    return;
                }

                ReadRow();
            });
        }

        /// <summary>
        /// Gates every outgoing write and every transfer handler, including downloads: it needs a
        /// peer, a non-empty public key, and the peer in the Invite state.
        /// </summary>
        public bool Writable()
        {
            if (peer == null)
                return false;

            if (PublicKey() == null)
                return false;

            if (peer.State != Peer.StateEnum.Invite)
                return false;

            return true;
        }

        /// <summary>
        /// Incoming entries are decrypted only when this holds; otherwise ProcessBatch and Process
        /// drop them.
        /// </summary>
        public bool Readable()
        {
            if (PrivateKey() == null)
                return false;

            return true;
        }

        public List<Row> GetInBoundCompleted()
        {
            var result = new List<Row>();
            foreach (Row row in rowList)
            {
                if (row.Flow != Row.FlowEnum.InBound)
                    continue;

                if (row.State != Row.StateEnum.Completed)
                    continue;

                result.Add(row);
            }
            return result;
        }

        /// <summary>
        /// The bound is inclusive: a row whose Timestamp equals fromTimestamp is returned.
        /// </summary>
        public List<Row> GetInBoundCompleted(long fromTimestamp)
        {
            var result = new List<Row>();
            foreach (Row row in rowList)
            {
                if (row.Flow != Row.FlowEnum.InBound)
                    continue;

                if (row.State != Row.StateEnum.Completed)
                    continue;

                if (row.Timestamp < fromTimestamp)
                    continue;

                result.Add(row);
            }
            return result;
        }

        /// <summary>
        /// Collapses a missing peer, a null key and an empty key into null, so callers test one
        /// case.
        /// </summary>
        private string PublicKey()
        {
            if (peer == null)
                return null;

            if (peer.Public == null)
                return null;

            if (peer.Public.Length == 0)
                return null;

            return peer.Public;
        }

        private string PrivateKey()
        {
            if (peer == null)
                return null;

            if (peer.Private == null)
                return null;

            if (peer.Private.Length == 0)
                return null;

            return peer.Private;
        }

        /// <summary>
        /// Returns an empty string without a peer; this value keys rows in the local store and in
        /// Row.Create.
        /// </summary>
        public string PeerID()
        {
            if (peer == null)
                return string.Empty;

            return peer.PeerID;
        }

        /// <summary>
        /// Clears the remote data, removes each row through Remove (which also deletes its local
        /// file), then drops every local row for the peer.
        /// </summary>
        public void Destroy()
        {
            if (fireBase != null)
                fireBase.Clear();

            // Remove changes rowList, so the rows are copied first to avoid modifying the
            // collection while enumerating it. A storage row still at or below Flowing is
            // cancelled instead of removed, so it can stay in rowList.
            var rows = new List<Row>();
            foreach (Row row in rowList)
                rows.Add(row);

            foreach (var row in rows)
                Remove(row);

            LocalBase.GetInstance().RemoveAllRow(fireBase.Peer());
        }

        public void Resume()
        {
            SetEvent?.Invoke(rowList.List());
        }

        /// <summary>
        /// Deletes the stored file object for a row key when its metadata can no longer be
        /// decrypted; both outcomes are only logged.
        /// </summary>
        private void RemoveStroage(string key)
        {
            fireBase.Delete(key, () =>
            {
                Logger.Info(title, "Delete Storage", key);
            },
            () =>
            {
                Logger.Error(title, "Failure Storage", key);
            });
        }

        /// <summary>
        /// Restarts the expiry clock for every unpinned row whose state is Alone or later in enum
        /// order, so RemoveExpired measures from now.
        /// </summary>
        public void ResetExpired()
        {
            foreach (Row row in rowList)
            {
                if (row.Pin)
                    continue;

                if (row.State < Row.StateEnum.Alone)
                    continue;

                row.StartedTime = TimeStamp.GetInstance().Current();
                row.Flush();
            }
        }

        /// <summary>
        /// A row expires when elapsed &gt;= max. For example, with max 600 a row whose StartedTime
        /// is 600 units old gives max - elapsed = 0 and is removed, while one 599 old is kept.
        /// </summary>
        public void RemoveExpired(long max)
        {
            var expiredRowList = new List<Row>();
            foreach (Row row in rowList)
            {
                if (row.Pin)
                    continue;

                if (row.State < Row.StateEnum.Alone)
                    continue;

                var elapsed = TimeStamp.GetInstance().Current() - row.StartedTime;
                if (max - elapsed > 0)
                    continue;

                expiredRowList.Add(row);
            }

            foreach (var row in expiredRowList)
                Remove(row);
        }

        /// <summary>
        /// Handles the bulk snapshot in two phases: decrypting and sorting entries, then applying
        /// them in an order that lets actions and downloads find the rows created from the same
        /// batch.
        /// </summary>
        private void ProcessBatch(List<RowWrapper> rowWrapperList)
        {
            var newRows = new List<Row>();
            var contentsPairList = new List<RowPair>();
            var actionList = new List<ActionPair>();
            foreach (var wrapper in rowWrapperList)
            {
                // An invalid wrapper, or a missing private key, skips the entry without deleting
                // anything.
                if (wrapper.IsValid() && Readable())
                {
                    var payload = wrapper.Decrypt(PrivateKey());
                    if (wrapper.IsContents())
                    {
                        var contentsType = wrapper.GetTypeString();
                        var contentsFormat = new RowContentsType(contentsType);

                        // A storage entry whose metadata fails to decrypt cannot be downloaded, so
                        // its stored file is deleted and the entry skipped. A non-storage entry
                        // with a null payload is simply dropped.
                        if (contentsFormat.IsStorageFormat() && payload == null)
                        {
                            RemoveStroage(wrapper.GetRowKey());
                            continue;
                        }

                        if (payload != null)
                        {
                            // CreateMem builds the row in memory only; Row.Flush(newRows) after
                            // the loop persists the whole batch at once.
                            var row = Row.CreateMem(PeerID(), contentsFormat.Format(), wrapper.GetRowKey(), payload, wrapper.GetTimestamp(), contentsFormat.Flow(), contentsFormat.State());
                            // The AES key is kept with its row so a download can be started once
                            // the row is in the list.
                            contentsPairList.Add(new RowPair(row, wrapper.AESKey(PrivateKey())));
                            newRows.Add(row);
                        }
                    }
                    else if (wrapper.IsAction())
                    {
                        if (payload == null)
                            continue;

                        var actionType = new RowActionType(wrapper.GetTypeString());
                        actionList.Add(new ActionPair(payload, actionType));
                        // The acknowledgement and the user action event go out immediately, while
                        // the state change waits until the rows below have been added.
                        WriteAck(actionType.Ack(), payload);
                        UserActionEvent?.Invoke(payload, actionType.Action());
                    }                  
                }
            }
            Row.Flush(newRows);
            // Duplicates of rows already in the list become state updates instead of additions;
            // see AddToList.
            AddToList(newRows);

            // Applied after AddToList, so an action aimed at a row from this same batch finds it
            // in rowList rather than falling back to the local store.
            foreach (var action in actionList)
                UpdateToList(action.Contents(), action.ActionType().State());

            foreach (var contentsPair in contentsPairList)
            {
                // Downloads start last, so the handler callbacks calling UpdateToList find the row
                // in the list.
                if (contentsPair.GetRow().IsStorageFormat() && contentsPair.GetRow().State == Row.StateEnum.Flowing)
                {
                    CreateDownloadHandler(contentsPair.GetRow(), contentsPair.GetAESKey());
                }
            }
        }

        /// <summary>
        /// The bulk snapshot's children are each wrapped and logged. A non-empty snapshot replaces
        /// whatever was pending remotely.
        /// </summary>
        private void ReadRow()
        {
            fireBase.ReadRowBulK(valueSnapshot =>
            {
                var wrapperList = new List<RowWrapper>();
                Logger.Info(title, "ReadUserRowBulk:AddValue", valueSnapshot.Key);
                IIterator iterator = valueSnapshot.Children.Iterator();
                while (iterator.HasNext)
                {
                    var childSnapshot = (DataSnapshot)iterator.Next();
                    var rowWrapper = new RowWrapper(childSnapshot);
                    wrapperList.Add(rowWrapper);
                    LogWrite("ReadUserRowBulk:AddChild", childSnapshot);
                }

                if (wrapperList.Count > 0)
                {
                    // The remote copies are deleted before processing, and ProcessBatch runs
                    // whatever the async delete reports, so the entries are consumed once and live
                    // on only in rowList and the local store.
                    RemoveAllRow();
                    ProcessBatch(wrapperList);
                }

                // The change subscription starts even when the bulk snapshot was empty.
                ReadRowChanged();
            },
             cancelled =>
             {
                 // Only this failure and the change subscription's cancellation use the codes 2000
                 // and 2001.
                 ErrorEvent?.Invoke(errorCodeBegin);
                 Logger.Error(title, "ReadUserRowBulk:Cancelled : " + cancelled.Code.ToString());
             });

            }

        /// <summary>
        /// Rows loaded from the local store are still Flowing when no transfer was running for them
        /// at load time, so they are marked Failed and flushed. Failed can later move back to
        /// Flowing through Resume.
        /// </summary>
        private void InitReadFromLocal()
        {
            var list = LocalBase.GetInstance().ReadAllRow(PeerID());
            if (list == null)
                return;

            foreach (var row in list)
            {
                if (row.State == Row.StateEnum.Flowing)
                {
                    row.State = Row.StateEnum.Failed;
                    row.Flush();
                }
            }

            rowList.Set(list);
        }

        /// <summary>
        /// A row already in rowList is not added again; its state is passed to UpdateToList, so the
        /// usual transition rules decide whether it changes. AddBulkEvent fires even when
        /// addRowList is empty.
        /// </summary>
        private void AddToList(List<Row> list)
        {
            var addRowList = new List<Row>();
            foreach (var row in list)
            {
                if (rowList.Contains(row))
                {
                    UpdateToList(row.RowKey, row.State);
                    Logger.Error(title, "AddToList:Already Added Row : " + row.RowKey);
                    continue;
                }

                addRowList.Add(row);
                rowList.Add(row);
            }
            AddBulkEvent?.Invoke(addRowList);
        }

        /// <summary>
        /// Single-row version used by Process, Text and CreateUploadHandler; it raises AddEvent
        /// rather than AddBulkEvent.
        /// </summary>
        private void AddToList(Row row)
        {
            if (rowList.Contains(row))
            {
                UpdateToList(row.RowKey, row.State);
                return;
            }

            rowList.Add(row);
            AddEvent?.Invoke(row);
        }

        /// <summary>
        /// Allowed transitions: Failed or Paused to Flowing or Completed; Flowing to Completed,
        /// Paused or Failed; Completed to Seen or Alone; Seen to Alone or Remove; Alone to Remove.
        /// Every other pair returns false. For example, Completed to Remove is refused and must
        /// pass through Seen or Alone first.
        /// </summary>
        private bool IsUpdatableState(Row.StateEnum oldState, Row.StateEnum newState)
        {
            // no need
            if (oldState == newState)
                return false;

            if (oldState == Row.StateEnum.Failed)
            {
                if (newState == Row.StateEnum.Flowing)
                    return true;

                if (newState == Row.StateEnum.Completed)
                    return true;
            }
            else if (oldState == Row.StateEnum.Paused)
            {
                if (newState == Row.StateEnum.Flowing)
                    return true;

                if (newState == Row.StateEnum.Completed)
                    return true;
            }
            else if (oldState == Row.StateEnum.Flowing)
            {
                if (newState == Row.StateEnum.Completed)
                    return true;

                if (newState == Row.StateEnum.Paused)
                    return true;

                if (newState == Row.StateEnum.Failed)
                    return true;
            }
            else if (oldState == Row.StateEnum.Completed)
            {
                if (newState == Row.StateEnum.Seen)
                    return true;

                if (newState == Row.StateEnum.Alone)
                    return true;
            }
            else if (oldState == Row.StateEnum.Seen)
            {
                if (newState == Row.StateEnum.Alone)
                    return true;

                if (newState == Row.StateEnum.Remove)
                    return true;
            }
            else if (oldState == Row.StateEnum.Alone)
            {
                if (newState == Row.StateEnum.Remove)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Used when the row key is not in rowList: it reads the row from the local store by peer
        /// and key, ignores a missing row, and applies the same transition rules.
        /// </summary>
        private void UpdateToLocal(string rowKey, Row.StateEnum state)
        {
            var row = Row.Read(PeerID(), rowKey);
            if (row == null)
                return;

            if (IsUpdatableState(row.State, state) == false)
            {
                Logger.Error(title, "UpdateLocal : No Need Update, " + row.State + ", " + state, row.RowKey);
                return;
            }

            if (row.State != state)
            {
                row.State = state;
                row.Flush();
            }   
        }

        /// <summary>
        /// Unknown keys fall through to the local store. For a listed row, a Remove state goes
        /// through Remove(row), which also deletes the row's local file; any other allowed state is
        /// set, flushed and announced.
        /// </summary>
        private void UpdateToList(string rowKey, Row.StateEnum state)
        {
            if (rowList.Contains(rowKey) == false)
            {
                UpdateToLocal(rowKey, state);
                return;
            }

            var row = rowList.Find(rowKey);
            if (IsUpdatableState(row.State, state) == false)
            {
                Logger.Error(title, "UpdateToList : No Need Update, " + row.State + ", " + state, row.RowKey);
                return;
            }

            if (state == Row.StateEnum.Remove)
            {
                Remove(row);
                return;
            }
            if (row.State != state)
            {
                row.State = state;
                row.Flush();
                UpdateEvent?.Invoke(row);
            }
        }

        /// <summary>
        /// Returns true only when the file existed and was deleted; a missing file or an exception
        /// gives false.
        /// </summary>
        private bool RemoveFile(string path)
        {
            try
            {
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error(title, "RemoveFile : " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// A storage row at or below Flowing in enum order is cancelled through its handler and
        /// left in the list. Any other storage row has its local file deleted (the decrypted
        /// download for inbound rows, the source copy for outbound rows) before it leaves the list.
        /// </summary>
        public void Remove(Row row)
        {
            if (row.IsStorageFormat())
            {
                if (row.State <= Row.StateEnum.Flowing)
                {
                    Cancel(row);
                    return;
                }

                string path = null;
                if (row.Flow == Row.FlowEnum.InBound)
                    path = new TransferFileUri(row.RowKey).DownloadDecrypted();
                else if (row.Flow == Row.FlowEnum.OutBound)
                    path = new TransferFileUri(row.RowKey).UploadSource();

                if (path != null)
                {
                    if (RemoveFile(path))
                        Logger.Info(title, "RemoveFile : " + path, row.RowKey);
                    else
                        Logger.Error(title, "RemoveFile : " + path, row.RowKey);
                }
            }

            RemoveFromList(row);
        }

        /// <summary>
        /// The Remove state is flushed even when the row is not in rowList; RemoveEvent fires only
        /// if the list actually held it.
        /// </summary>
        private void RemoveFromList(Row row)
        {
            row.State = Row.StateEnum.Remove;
            row.Flush();
            if (rowList.Remove(row))
                RemoveEvent?.Invoke(row);
        }

        /// <summary>
        /// Handles one added or changed remote entry with the same rules as ProcessBatch. Here,
        /// though, an action's state is applied before UserActionEvent fires, and the row is built
        /// with Row.Create rather than CreateMem.
        /// </summary>
        private void Process(DataSnapshot snapshot)
        {
            // The remote entry is deleted first, before the validity and key checks, so invalid or
            // undecryptable entries are consumed as well.
            RemoveRow(snapshot.Key);
            var wrapper = new RowWrapper(snapshot);
            if (wrapper.IsValid() == false)
                return;

            if (Readable() == false)
                return;

            var payload = wrapper.Decrypt(PrivateKey());
            if (wrapper.IsContents())
            {
                var contentsType = wrapper.GetTypeString();
                var contentsFormat = new RowContentsType(contentsType);

                if (contentsFormat.IsStorageFormat() && payload == null)
                {
                    RemoveStroage(wrapper.GetRowKey());
                    return;
                }
         
                if (payload == null)
                    return;

                var row = Row.Create(PeerID(), contentsFormat.Format(), wrapper.GetRowKey(), payload, wrapper.GetTimestamp(), contentsFormat.Flow(), contentsFormat.State());
                AddToList(row);

                if (row.IsStorageFormat() && row.State == Row.StateEnum.Flowing)
                {
                    // The download starts only after AddToList, so the handler's state updates
                    // find the row.
                    var aesKey = wrapper.AESKey(PrivateKey());
                    CreateDownloadHandler(row, aesKey);
                }
                   
            }
            else if (wrapper.IsAction())
            {
                if (payload == null)
                    return;

                var actionType = new RowActionType(wrapper.GetTypeString());
                WriteAck(actionType.Ack(), payload);
                UpdateToList(payload, actionType.State());
                UserActionEvent?.Invoke(payload, actionType.Action());
            }
        }

        /// <summary>
        /// Added and changed children are both processed. Removals are only logged, since Process
        /// itself deletes each entry it handles.
        /// </summary>
        private void ReadRowChanged()
        {
            fireBase.ReadRow(snapshot =>
            {
                LogWrite("ReadRow:Add", snapshot);
                Process(snapshot);
            },
            snapshot =>
            {
                LogWrite("ReadRow:Change", snapshot);
                Process(snapshot);
            },
            snapshot =>
            {
                LogWrite("ReadRow:Remove", snapshot);
            },
            cancelled =>
            {
                ErrorEvent?.Invoke(errorCodeBegin + 1);
                Logger.Write("ReadRow:Cancelled : " + cancelled.Code.ToString());
            });
        }

        /// <summary>
        /// Logging only: it records the entry's type and row key, or marks it invalid.
        /// </summary>
        private void LogWrite(string header, DataSnapshot snapshot)
        {
            var wrapper = new RowWrapper(snapshot);
            if (wrapper.IsValid() == false)
            {
                Logger.Error(title, header + " : Invalid row", snapshot.Key);                
                return;
            }

            Logger.Info(title, header + " : " + wrapper.GetTypeString(), wrapper.GetRowKey());
        }

        /// <summary>
        /// Fire-and-forget: the result is only logged and nothing waits on it.
        /// </summary>
        private void RemoveRow(string rowKey)
        {
            fireBase.RemoveRow(rowKey, removeSuccess =>
            {
                Logger.Info(title, "RemoveRow : " + removeSuccess, rowKey);
            });
        }

        private void RemoveAllRow()
        {
            fireBase.RemoveAllRow(removeSuccess =>
            {
                Logger.Info(title, "RemoveAllRow : " + removeSuccess);
            });
        }

        /// <summary>
        /// Returns the new Firebase push key at once, or null when encryption fails. The callback
        /// later moves the row with that key to Completed or Failed, subject to IsUpdatableState.
        /// </summary>
        private string WriteRow(string type, string contents, EncryptContents encryptContents)
        {
            var wrapper = new RowWrapper(type, contents);
            var encryptedTuple = wrapper.Encrypt(encryptContents);
            if (encryptedTuple == null)
                return null;

            return fireBase.WriteRow(wrapper.GetTypeString(), encryptedTuple.Item1, encryptedTuple.Item2, (pushKey, writeSuccess) =>
            {
                if (writeSuccess)
                {
                    UpdateToList(pushKey, Row.StateEnum.Completed);
                }
                else
                {
                    UpdateToList(pushKey, Row.StateEnum.Failed);
                }

                Logger.Info(title, "WriteRow : " + wrapper.GetTypeString() + ", " + writeSuccess, pushKey);
            });
        }

        /// <summary>
        /// Writes under a key the caller already holds, used to resend a text and to publish an
        /// upload's final metadata under the upload's row key.
        /// </summary>
        private string WriteRow(string rowKey, string type, string contents, EncryptContents encryptContents)
        {
            var wrapper = new RowWrapper(type, contents);
            var encryptedTuple = wrapper.Encrypt(encryptContents);
            if (encryptedTuple == null)
                return null;

            return fireBase.WriteRow(rowKey, wrapper.GetTypeString(), encryptedTuple.Item1, encryptedTuple.Item2, (pushKey, writeSuccess) =>
            {
                if (writeSuccess)
                {
                    UpdateToList(pushKey, Row.StateEnum.Completed);
                }
                else
                {
                    UpdateToList(pushKey, Row.StateEnum.Failed);
                }

                Logger.Info(title, "WriteRow : " + wrapper.GetTypeString() + ", " + writeSuccess, pushKey);
            });
        }

        /// <summary>
        /// Sends an action naming rowKey, encrypted with the peer's public key. The local row is
        /// not changed here; state changes arrive only as actions read back through Process or
        /// ProcessBatch.
        /// </summary>
        private void WriteSyn(string type, string rowKey)
        {
            if (Writable() == false)
                return;

            if (type == null)
                return;

            var wrapper = new RowWrapper(type, rowKey);
            var encryptedTuple = wrapper.Encrypt(PublicKey());
            if (encryptedTuple == null)
                return;

            fireBase.WriteRowSyn(wrapper.GetTypeString(), encryptedTuple.Item1, encryptedTuple.Item2, (key, writeSuccess) =>
            {
                Logger.Info(title, "WriteSyn : " + wrapper.GetTypeString() + ", " + writeSuccess, key, rowKey);
            });
        }

        /// <summary>
        /// The acknowledgement type comes from actionType.Ack(); a null type means that action gets
        /// no acknowledgement.
        /// </summary>
        private void WriteAck(string type, string rowKey)
        {
            if (Writable() == false)
                return;

            if (type == null)
                return;

            var wrapper = new RowWrapper(type, rowKey);
            var encryptedTuple = wrapper.Encrypt(PublicKey());
            if (encryptedTuple == null)
                return;

            fireBase.WriteRowAck(wrapper.GetTypeString(), encryptedTuple.Item1, encryptedTuple.Item2, (key, writeSuccess) =>
            {
                Logger.Info(title, "WriteAck : " + wrapper.GetTypeString() + ", " + writeSuccess, key, rowKey);
            });
        }

        /// <summary>
        /// Applies only to rows at or below Paused in enum order. Outbound text is resent under its
        /// existing key, and the write callback then sets Completed or Failed. A storage row moves
        /// to Flowing only when its handler reports a successful resume.
        /// </summary>
        public void Resume(Row row)
        {
            if (row.State <= Row.StateEnum.Paused)
            {
                if (row.Format == Row.FormatEnum.Text && row.Flow == Row.FlowEnum.OutBound)
                {
                    Text(row);
                    return;
                }
                else if (row.IsStorageFormat())
                {
                    if (ResumeTransfer(row))
                        UpdateToList(row.RowKey, Row.StateEnum.Flowing);
                    return;
                }
            }
        }

        /// <summary>
        /// Rows above Flowing are ignored. Outbound text is removed locally only, since nothing
        /// remote is waiting on it, while storage rows are cancelled through their handler.
        /// </summary>
        public void Cancel(Row row)
        {
            if (row.State <= Row.StateEnum.Flowing)
            {
                if (row.IsStorageFormat())
                {
                    CancelTransfer(row);
                    return;
                }
                else if (row.Format == Row.FormatEnum.Text && row.Flow == Row.FlowEnum.OutBound)
                {
                    RemoveFromList(row);
                    return;
                }
            }
        }

        /// <summary>
        /// Only a Flowing storage row can be paused; the Paused state is set later by the handler
        /// callback, not here.
        /// </summary>
        public void Pause(Row row)
        {
            if (row.State == Row.StateEnum.Flowing)
            {
                if (row.IsStorageFormat())
                {
                    PauseTransfer(row);
                    return;
                }
            }
        }

        private void Text(Row row)
        {
            if (!Writable())
                return;

            // A null result means encryption failed and nothing was written (error 2002).
            if (WriteRow(row.RowKey, Row.FormatEnum.Text.ToString(), row.Contents, new EncryptContents(PublicKey())) == null)
            {
                ErrorEvent?.Invoke(errorCodeBegin + 2);
                Logger.Error(title, "Text Error : No Rowkey");
                return;
            }
        }

        public void Text(string contents)
        {
            if (!Writable())
                return;

            // The push key from WriteRow becomes the row key, so the row can be created only after
            // the write is issued.
            var rowKey = WriteRow(Row.FormatEnum.Text.ToString(), contents, new EncryptContents(PublicKey()));
            if (rowKey == null)
            {
                ErrorEvent?.Invoke(errorCodeBegin + 3);
                Logger.Error(title, "Text Error : No Rowkey");
                return;                        
            }

            var timestamp = TimeStamp.GetInstance().Current();
            // Starts as Flowing; the write callback then moves it to Completed or Failed.
            var row = Row.Create(PeerID(), Row.FormatEnum.Text, rowKey, contents, timestamp, Row.FlowEnum.OutBound, Row.StateEnum.Flowing);
            AddToList(row);
        }

        public void Alone(string rowKey)
        {
            if (!Writable())
                return;

            // Sends the request only; the row's state changes when the matching action comes back.
            WriteSyn(RowActionType.ActionEnum.AloneSyn.ToString(), rowKey);
        }

        public void Seen(string rowKey)
        {
            if (!Writable())
                return;

            WriteSyn(RowActionType.ActionEnum.Seen.ToString(), rowKey);
        }

        /// <summary>
        /// Prefers a handler already cached for the row's ID; otherwise it restores one from saved
        /// handler state. Outbound rows get an upload handler and all others a download handler,
        /// and either read can return null.
        /// </summary>
        private ITransferHandler GetTransferHander(Row row)
        {
            foreach (var handler in transferHandlerList)
                if (handler.GetRowID() == row.ID)
                    return handler;

            if (row.Flow == Row.FlowEnum.OutBound)
                return ReadUploadHandler (row);

            return ReadDownloadHandler(row);
        }

        /// <summary>
        /// The true/false result is used only by Resume; the error codes 2004 and 2005 tell a
        /// missing handler apart from a refused cancel.
        /// </summary>
        private bool CancelTransfer(Row row)
        {
            var transferHandler = GetTransferHander(row);
            if (transferHandler == null)
            {
                ErrorEvent?.Invoke(errorCodeBegin + 4);
                Logger.Error(title, "No handler On Cancel", row.RowKey);
                return false;
            }

            if (transferHandler.Cancel() == false)
            {
                ErrorEvent?.Invoke(errorCodeBegin + 5);
                Logger.Error(title, "Cancel Failed", row.RowKey);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Error codes 2006 for no handler and 2007 for a refused pause.
        /// </summary>
        private bool PauseTransfer(Row row)
        {
            var transferHandler = GetTransferHander(row);
            if (transferHandler == null)
            {
                Logger.Error(title, "No handler On Pause", row.RowKey);
                ErrorEvent?.Invoke(errorCodeBegin + 6);
                return false;
            }

            if (transferHandler.Pause() == false)
            {
                Logger.Error(title, "Pause On Failed", row.RowKey);
                ErrorEvent?.Invoke(errorCodeBegin + 7);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Error codes 2008 for no handler and 2009 for a refused resume.
        /// </summary>
        private bool ResumeTransfer(Row row)
        {
            var transferHandler = GetTransferHander(row);
            if (transferHandler == null)
            {
                Logger.Error(title, "No handler On Failed", row.RowKey);
                ErrorEvent?.Invoke(errorCodeBegin + 8);
                return false;
            }

            if (transferHandler.Resume() == false)
            {
                Logger.Error(title, "Resume On Failed", row.RowKey);
                ErrorEvent?.Invoke(errorCodeBegin + 9);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Row contents hold the file metadata JSON. Invalid metadata returns null with the row
        /// left in place, while an invalid handler removes the row (error 2010). Handler callbacks
        /// report progress, move the row to Completed or Paused, or remove it and forward the
        /// handler's own error code.
        /// </summary>
        private DownloadHandler CreateDownloadHandler(Row row, byte[] aesKey)
        {
            if (Writable() == false)
                return null;

            FileMeta meta = FileMeta.ConvertFromJson(row.Contents);
            if (meta.IsValid() == false)
                return null;

            var downloadHandler = new DownloadHandler(row.ID, row.RowKey, aesKey, fireBase,
                (state, progress) =>
                {
                    // Transfer progress only raises an event; it never changes the row's state.
                    if (state == DownloadHandler.StateEnum.Transfer)
                    {
                        TransferEvent?.Invoke(row, progress.Percent());
                        return;
                    }
                    else if (state == DownloadHandler.StateEnum.Success)
                    {
                        UpdateToList(row.RowKey, Row.StateEnum.Completed);
                    }
                    else if (state == DownloadHandler.StateEnum.Paused)
                    {
                        UpdateToList(row.RowKey, Row.StateEnum.Paused);
                    }
                },
                (code) =>
                {
                    RemoveFromList(row);
                    ErrorEvent?.Invoke(code);
                });

            if (!downloadHandler.IsValid())
            {
                RemoveFromList(row);
                ErrorEvent?.Invoke(errorCodeBegin + 10);
                Logger.Error(title, "Created Invalid DownloadHandler, " + row.Contents, row.RowKey);                
                return null;
            }

            transferHandlerList.Add(downloadHandler);
            // Large or unknown-size files are not downloaded automatically. For example, Size
            // 2500000 or -1 leaves the row Paused (Flowing to Paused is allowed) until Resume,
            // while Size 400000 starts transferring at once.
            if (meta.Size > 1000000L || meta.Size == -1)
            {
                UpdateToList(row.RowKey, Row.StateEnum.Paused);
            }
            else
            {
                downloadHandler.Transfer();
            }
            return downloadHandler;
        }

        /// <summary>
        /// Restores a handler from saved state by row ID without starting it. A null or invalid
        /// result removes the row (errors 2011 and 2012).
        /// </summary>
        private DownloadHandler ReadDownloadHandler(Row row)
        {
            if (Writable() == false)
                return null;

            var downloadHandler = DownloadHandler.Get(row.ID, fireBase,
                (state, progress) =>
                {
                    if (state == DownloadHandler.StateEnum.Transfer)
                    {
                        TransferEvent?.Invoke(row, progress.Percent());
                        return;
                    }
                    else if (state == DownloadHandler.StateEnum.Success)
                    {
                        UpdateToList(row.RowKey, Row.StateEnum.Completed);
                    }
                    else if (state == DownloadHandler.StateEnum.Paused)
                    {
                        UpdateToList(row.RowKey, Row.StateEnum.Paused);
                    }
                },
                (code) => 
                {
                    RemoveFromList(row);
                    ErrorEvent?.Invoke(code);
                });

            if (downloadHandler == null || (downloadHandler != null && downloadHandler.IsValid() == false))
            {
                RemoveFromList(row);

                if (downloadHandler == null)
                {
                    ErrorEvent?.Invoke(errorCodeBegin + 11);
                    Logger.Error(title, "No DownloadHandler, " + row.Contents, row.RowKey);
                }
                else
                {
                    ErrorEvent?.Invoke(errorCodeBegin + 12);
                    Logger.Error(title, "Get Invalid DownloadHandler, " + row.Contents, row.RowKey);
                }
                return null;
            }
            transferHandlerList.Add(downloadHandler);
            return downloadHandler;
        }

        /// <summary>
        /// The outbound row is added as Flowing before the handler exists, so compress and transfer
        /// progress have a row to report against. One EncryptContents supplies the AES key used for
        /// the file and, later, for the final metadata write.
        /// </summary>
        private UploadHandler CreateUploadHandler(string rowKey, string srcPath, FileMeta meta)
        {
            if (Writable() == false)
                return null;

            var encryptContents = new EncryptContents(PublicKey());
            var row = Row.Create(PeerID(), meta.Format, rowKey,
                                 meta.ConvertToJson(), TimeStamp.GetInstance().Current(),
                                 Row.FlowEnum.OutBound,
                                 Row.StateEnum.Flowing);
            // If the handler turns out invalid below, this row is removed again (error 2014).
            AddToList(row);

            var uploadHandler = new UploadHandler(row.ID, rowKey, srcPath, meta, encryptContents.AESKey(), fireBase,
                (state, progress) =>
                {
                    if (state == UploadHandler.StateEnum.Compress)
                    {
                        CompressEvent?.Invoke(row, progress.Percent());
                        return;
                    }
                    else if (state == UploadHandler.StateEnum.Transfer)
                    {
                        TransferEvent?.Invoke(row, progress.Percent());
                        return;
                    }
                    else if (state == UploadHandler.StateEnum.Success)
                    {
                        // The peer can stop being writable during a long upload; the row is then
                        // dropped and no metadata is published (error 2013).
                        if (Writable() == false)
                        {
                            RemoveFromList(row);
                            ErrorEvent?.Invoke(errorCodeBegin + 13);
                            return;
                        }

                        // The published size is the transferred byte count reported by the
                        // handler, which can differ from the size first given in meta.
                        meta.Size = progress.Transferred();
                        // Publishing under the same rowKey lets the WriteRow callback move this
                        // row to Completed or Failed.
                        WriteRow(rowKey, meta.Format.ToString(), meta.ConvertToJson(), new EncryptContents(PublicKey(), encryptContents.AESKey()));
                    }
                    else if (state == UploadHandler.StateEnum.Paused)
                    {
                        UpdateToList(rowKey, Row.StateEnum.Paused);
                    }
                },
                (code) =>
                {
                    RemoveFromList(row);
                    ErrorEvent?.Invoke(code);
                });

            if (!uploadHandler.IsValid())
            {
                RemoveFromList(row);
                ErrorEvent?.Invoke(errorCodeBegin + 14);
                Logger.Error(title, "Cretated Invalid UploadHandler, " + row.Contents, row.RowKey);
                return null;
            }

            transferHandlerList.Add(uploadHandler);
            // Uploads start at once whatever the size, unlike downloads.
            uploadHandler.Transfer();
            return uploadHandler;
        }

        /// <summary>
        /// Unlike ReadDownloadHandler, invalid metadata here removes the row. Null or invalid
        /// restored handlers also remove it (errors 2016 and 2017).
        /// </summary>
        private UploadHandler ReadUploadHandler(Row row)
        {
            if (Writable() == false)
                return null;

            FileMeta meta = FileMeta.ConvertFromJson(row.Contents);
            if (meta.IsValid() == false)
            {
                RemoveFromList(row);
                return null;
            }

            // Declared before assignment so the callback can call uploadHandler.AESKey() when it
            // runs, after Get has returned; C# rejects a lambda that reads a local in its own
            // initializer.
            UploadHandler uploadHandler = null;
            uploadHandler = UploadHandler.Get(row.ID, meta, fireBase,
                (state, progress) =>
                {
                    if (state == UploadHandler.StateEnum.Compress)
                    {
                        CompressEvent?.Invoke(row, progress.Percent());
                        return;
                    }
                    else if (state == UploadHandler.StateEnum.Transfer)
                    {
                        TransferEvent?.Invoke(row, progress.Percent());
                        return;
                    }
                    else if (state == UploadHandler.StateEnum.Success)
                    {
                        // Same writability recheck as in a fresh upload, with error 2015.
                        if (Writable() == false)
                        {
                            RemoveFromList(row);
                            ErrorEvent?.Invoke(errorCodeBegin + 15);
                            return;
                        }

                        meta.Size = progress.Transferred();
                        WriteRow(row.RowKey, meta.Format.ToString(), meta.ConvertToJson(), new EncryptContents(PublicKey(), uploadHandler.AESKey()));
                    }
                    else if (state == UploadHandler.StateEnum.Paused)
                    {
                        UpdateToList(row.RowKey, Row.StateEnum.Paused);
                    }
                },
                (code) =>
                {
                    RemoveFromList(row);
                    ErrorEvent?.Invoke(code);
                });

            if (uploadHandler == null || (uploadHandler != null && uploadHandler.IsValid() == false))
            {
                RemoveFromList(row);

                if (uploadHandler == null)
                {
                    ErrorEvent?.Invoke(errorCodeBegin + 16);
                    Logger.Error(title, "No UploadHandler, " + row.Contents, row.RowKey);
                }
                else
                {
                    ErrorEvent?.Invoke(errorCodeBegin + 17);
                    Logger.Error(title, "Get Invalid UploadHandler, " + row.Contents, row.RowKey);
                }
                return null;
            }
            transferHandlerList.Add(uploadHandler);
            return uploadHandler;
        }

        public UploadHandler Upload(string srcPath, FileMeta meta)
        {
            // Upload rows are keyed by a random GUID made here rather than by a Firebase push key,
            // and the final metadata write reuses it.
            var rowKey = $"{Guid.NewGuid()}";
            return CreateUploadHandler(rowKey, srcPath, meta);
        }
}
}
