/*
 * Downloads one encrypted object from Firebase Storage to a local file, deletes the remote copy,
 * and then decrypts the local file with the row's AES key, reporting progress and numbered errors
 * to the caller. Each step moves a File record through Downloading, Downloaded, Decrypted or
 * Remove. Pause, Resume and Cancel all branch on that state, so they act on the running download
 * before it finishes and on the decryption after it. Transfer starts the storage task, and its
 * completion callback deletes the remote object before it starts Decrypt. Decrypt runs on a
 * background task, and a continuation then cleans up and reports the outcome.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using Android.Net;
using Firebase.Storage;
using Ghost.Shared.Util;
using Ghost.Droid.Core;

namespace Ghost.Shared.Core
{
    /// <summary>
    /// Callers either construct a handler for a new row or use Get to rebuild one from the stored
    /// record, then drive it with Transfer, Pause, Resume and Cancel.
    /// </summary>
    public class DownloadHandler : ITransferHandler
    {
        /// <summary>
        /// Stages reported through progressEvent. These are separate from File.StateEnum, which is
        /// the state kept on the record.
        /// </summary>
        public enum StateEnum
        {
            Transfer,
            Paused,
            Success
        }

        /// <summary>
        /// Base of this handler's error codes. +0 means decryption failed, +1 means Transfer was
        /// called outside Downloading, and +2 means a storage task already exists. +3 means the
        /// remote delete failed after the download, +4 means the download failed, and +5 and +6
        /// mean a cancel before and after the download finished.
        /// </summary>
        readonly int errorCodeBegin = 3000;
        readonly string title = "Download";
        /// <summary>
        /// Set by Cancel when it stops a running storage task. Decrypt checks this flag first and
        /// returns a failure result.
        /// </summary>
        bool downloadCancelled = false;

        readonly Action<StateEnum, Progress> progressEvent;
        readonly Action<int> errorEvent;

        /// <summary>
        /// Record holding the row id, key, AES key and state. Every State assignment flushes it.
        /// </summary>
        readonly File file;

        readonly FireBase firebase;
        readonly DecryptFile decryptFile;
        readonly TransferFileUri fileUri;

        public DownloadHandler(int rowID, string rowKey, byte[] aesKey, FireBase firebase, Action<StateEnum, Progress> progressEvent, Action<int> errorEvent)
        {
            fileUri = new TransferFileUri(rowKey);
            
            // The new record starts in Downloading, and its stored path is the decrypted output
            // location, not the intermediate encrypted download.
            file = File.Create(rowID, rowKey, string.Empty, File.StateEnum.Downloading, fileUri.DownloadDecrypted(), aesKey);
            decryptFile = new DecryptFile(file.AESKey);

            this.firebase = firebase;
            this.progressEvent = progressEvent;
            this.errorEvent = errorEvent;

            Logger.Info(title, "Created DownloadHandler", fileUri.DownloadDecrypted(), rowKey);
        }

        /// <summary>
        /// Wraps a record already read by Get and keeps its current state, so Resume can continue
        /// from whichever stage it reached.
        /// </summary>
        DownloadHandler(File file, FireBase firebase, Action<StateEnum, Progress> progressEvent, Action<int> errorEvent)
        {
            fileUri = new TransferFileUri(file.RowKey);
            this.file = file;
            decryptFile = new DecryptFile(this.file.AESKey);

            this.firebase = firebase;
            this.progressEvent = progressEvent;
            this.errorEvent = errorEvent;

            Logger.Info(title, "Read DownloadHandler", fileUri.DownloadDecrypted(), file.RowKey);
        }


        /// <summary>
        /// Returns null when LocalBase has no record for the row, so callers must check before
        /// using the handler.
        /// </summary>
        public static DownloadHandler Get(int RowID, FireBase firebase, Action<StateEnum, Progress> progressAction, Action<int> errorAction)
        {
            File file = LocalBase.GetInstance().ReadFile(RowID);
            if (file == null) { return null; }
            return new DownloadHandler(file, firebase, progressAction, errorAction);
        }

        string GetRowKey() { return file.RowKey; }
        public int GetRowID() { return file.RowID; }
        public byte[] AESKey() { return file.AESKey; }

        public bool IsValid()
        {
            if (file == null) { return false; }
            return true;
        }

        /// <summary>
        /// The setter calls file.Flush on every change, so each transition is flushed before the
        /// next step runs.
        /// </summary>
        File.StateEnum State
        {
            get { return file.State; }
            set { file.State = value; file.Flush(); }
        }

        /// <summary>
        /// Deletes the encrypted intermediate file. If the file is already gone, it logs an error
        /// and returns false, and no caller acts on that result.
        /// </summary>
        bool RemoveDownloaded()
        {
            if (System.IO.File.Exists(fileUri.Download()))
            {
                System.IO.File.Delete(fileUri.Download());
                Logger.Info(title, "Remove Downloaded", fileUri.Download(), fileUri.DownloadDecrypted());
                return true;
            }
            Logger.Error(title, "Remove Downloaded Failed", fileUri.Download(), fileUri.DownloadDecrypted());
            return false;
        }

        bool IsDownloadExist()
        {
            return System.IO.File.Exists(fileUri.Download());
        }

        /// <summary>
        /// The first task returns whether decryption wrote the output, and the continuation acts on
        /// that result. Decryption only starts if the state is Downloaded and the encrypted file
        /// exists. Anything else counts as a failure.
        /// </summary>
        void Decrypt()
        {
            Task.Factory.StartNew(() =>
            {
                if (downloadCancelled) { return false; }

                if (State == File.StateEnum.Downloaded && IsDownloadExist())
                {
                    Logger.Info(title, "Decrypt Start", fileUri.Download(), fileUri.DownloadDecrypted());
                    bool result = decryptFile.Decrypt(fileUri.Download(), fileUri.DownloadDecrypted());
                    Logger.Info(title, "Decrypt End : " + result.ToString(), fileUri.Download());
                    return result;
                }

                // Unknown Error
                Logger.Error(title, "Decrypt Failed : " + State.ToString(), fileUri.Download(), fileUri.DownloadDecrypted());
                return false;

            }).ContinueWith(
            task =>
            {
                if (task.Result) // success
                {
                    // The encrypted copy is deleted before the state becomes Decrypted, so a
                    // finished record leaves no intermediate file behind.
                    RemoveDownloaded();
                    State = File.StateEnum.Decrypted;
                    this.progressEvent?.Invoke(StateEnum.Success, Progress.CreateHundredPercent());
                }
                else
                {
                    // Pause sets decryptFile.Cancel without changing the state. A failed run that
                    // is still in Downloaded is therefore reported as a pause, and Resume can call
                    // Decrypt again on the same file.
                    if (decryptFile.Cancel && State == File.StateEnum.Downloaded) // user interaction
                    {
                        this.progressEvent?.Invoke(StateEnum.Paused, Progress.CreateHundredPercent());
                    }
                    else if (State != File.StateEnum.Remove) // failure (Cancel has already reported its own)
                    {
                        RemoveDownloaded();
                        State = File.StateEnum.Remove;
                        errorEvent?.Invoke(errorCodeBegin);
                    }
                }
            });
        }

        /// <summary>
        /// Null until Transfer starts a download. Pause, Resume and Cancel check it to choose
        /// between acting on the running download and starting or discarding one.
        /// </summary>
        StorageTask TransferTask { get; set; }
        public bool Transfer()
        {
            // Any state other than Downloading discards the record and reports 3001. For example,
            // calling Transfer on a Decrypted record marks it Remove.
            if (State != File.StateEnum.Downloading)
            {
                State = File.StateEnum.Remove;
                errorEvent?.Invoke(errorCodeBegin + 1);
                Logger.Error(title, "Wrong State : " + State.ToString(), GetRowKey());
                return false;
            }

            if (TransferTask != null)
            {
                State = File.StateEnum.Remove;
                errorEvent?.Invoke(errorCodeBegin + 2);
                Logger.Error(title, "Duplicate Task : " + State.ToString(), GetRowKey());
                return false;
            }

            Logger.Info(title, "Start", GetRowKey());
            // Encrypted bytes are written to the Download path, which is kept apart from the
            // decrypted path stored on the record.
            Android.Net.Uri destination = Android.Net.Uri.Parse("file://" + fileUri.Download());

            TransferTask = firebase.Download(GetRowKey(), destination, progress => // OnProgress
            {
                this.progressEvent?.Invoke(StateEnum.Transfer, new Progress(progress.BytesTransferred, progress.TotalByteCount));
                Logger.Info(title, "Progress : " + progress.BytesTransferred, GetRowKey());
            },
            snapshot => // onComplete
            {
                Logger.Info(title, "Succes", GetRowKey());
                // The remote object is deleted before decryption starts. After this point the
                // local encrypted file is the only copy.
                firebase.Delete(GetRowKey(),
                () => // success
                {
                    // The state must be Downloaded before Decrypt runs, because Decrypt treats any
                    // other state as a failure.
                    State = File.StateEnum.Downloaded;
                    Decrypt();
                    Logger.Info(title, "Delete", GetRowKey());
                },
                () => // fail
                {
                    RemoveDownloaded();
                    State = File.StateEnum.Remove;
                    errorEvent?.Invoke(errorCodeBegin + 3);
                    Logger.Error(title, "Delete", GetRowKey());
                });
            },
            snapshot =>
            {
                // Fired when the storage task pauses. It reports the bytes received so far, so the
                // caller can show partial progress.
                this.progressEvent?.Invoke(StateEnum.Paused, new Progress(snapshot.BytesTransferred, snapshot.TotalByteCount));
                Logger.Info(title, "Paused", GetRowKey());
            },
            () => // onFail
            {
                // On a download failure, both the partial local file and the remote object are
                // removed. The result of the remote delete is only logged.
                RemoveDownloaded();
                State = File.StateEnum.Remove;
                errorEvent?.Invoke(errorCodeBegin + 4);
                Logger.Error(title, "Failure", GetRowKey());
                firebase.Delete(GetRowKey(), 
                () =>
                {
                    Logger.Info(title, "Delete", GetRowKey());
                }, 
                () =>
                {
                    Logger.Error(title, "Failure", GetRowKey());
                });
            });

            // firebase.Download can return null without starting. The caller is then told the
            // download is paused at zero rather than given an error, and TransferTask stays null,
            // so Resume calls Transfer again.
            if (TransferTask == null)
            {
                this.progressEvent?.Invoke(StateEnum.Paused, Progress.CreateZeroPercent());
            }

            return true;
        }

        public bool Cancel()
        {
            if (State == File.StateEnum.Downloading)
            {
                if (TransferTask != null)
                {
                    // Cancelling the storage task runs none of the callbacks above, so the record
                    // stays in Downloading. downloadCancelled only stops a later decryption.
                    TransferTask.Cancel(); // with no callback
                    downloadCancelled = true;
                    return true;
                }

                // With no running task, the remote object is deleted and the record is discarded
                // immediately with error 3005.
                firebase.Delete(GetRowKey(), 
                () => // success
                {
                    Logger.Info(title, "Delete", GetRowKey());
                }, 
                () => // fail
                {
                    Logger.Error(title, "Failure", GetRowKey());
                });
                RemoveDownloaded();
                State = File.StateEnum.Remove;
                errorEvent?.Invoke(errorCodeBegin + 5);
                return true;
            }

            if (State == File.StateEnum.Downloaded)
            {
                // The local file and record are discarded with 3006 before the cancel flag is set.
                // A decryption still running then fails, its continuation sees Remove, and it
                // reports nothing further.
                RemoveDownloaded();
                State = File.StateEnum.Remove;
                errorEvent?.Invoke(errorCodeBegin + 6);

                if(!decryptFile.Cancel)
                {
                    decryptFile.Cancel = true;
                    Logger.Error(title, "Cancel not set", GetRowKey());
                }
                return true;
            }

            if (State == File.StateEnum.Decrypted)
            {
                // Already finished, so success is reported again and the call still returns true.
                this.progressEvent?.Invoke(StateEnum.Success, Progress.CreateHundredPercent());
                Logger.Error(title, "Can't Cancel, Already Downloaded : " + State.ToString(), GetRowKey());
                return true;
            }
            Logger.Error(title, "Can't Cancel, Unknown State : " + State.ToString(), GetRowKey());
            return false;
        }

        /// <summary>
        /// While downloading, this pauses the storage task. After the download, it sets
        /// decryptFile.Cancel, which makes a running Decrypt report Paused. It returns false when
        /// there is no task and the state is unknown.
        /// </summary>
        public bool Pause()
        {
            if (State == File.StateEnum.Downloading)
            {
                if (TransferTask != null)
                {
                    TransferTask.Pause(); // pause downloading 
                    return true;
                }

                Logger.Error(title, "Can't Pause, No Transtask : " + State.ToString(), GetRowKey());
                return false;
            }

            if (State == File.StateEnum.Downloaded)
            {
                decryptFile.Cancel = true;
                return true;
            }

            if (State == File.StateEnum.Decrypted)
            {
                this.progressEvent?.Invoke(StateEnum.Success, Progress.CreateHundredPercent());
                Logger.Error(title, "Can't Pause, Already Downloaded : " + State.ToString(), GetRowKey());
                return true;
            }

            Logger.Error(title, "Can't Pause, Unknown State : " + State.ToString(), GetRowKey());
            return false;
        }

        public bool Resume()
        {
            if (State == File.StateEnum.Downloading)
            {
                if (TransferTask != null)
                {
                    TransferTask.Resume(); // resume downloading with no callback
                    return true;
                }

                // With no storage task, for example on a handler rebuilt by Get, the download is
                // started again through Transfer.
                Transfer();
                return true;
            }

            if (State == File.StateEnum.Downloaded)
            {
                // Restarts decryption from the encrypted file still on disk.
                Decrypt();
                return true;
            }

            if (State == File.StateEnum.Decrypted)
            {
                this.progressEvent?.Invoke(StateEnum.Success, Progress.CreateHundredPercent());
                Logger.Error(title, "Can't Resume, Already Downloaded : " + State.ToString(), GetRowKey());
                return true;
            }

            Logger.Error(title, "Can't Resume, Unknown State : " + State.ToString(), GetRowKey());
            return false;
        }
    }
}
