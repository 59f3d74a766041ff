/*
 * Uploads one local file to Firebase Storage. Images and videos may first be compressed, and the
 * result is encrypted with the row's AES key before the encrypted copy is uploaded. A File record
 * moves through Preparing, Uploading, Uploaded or Remove, and Pause, Resume and Cancel branch on
 * that state. Transfer prepares the file on a background task, and its continuation switches to
 * Uploading and calls Upload. Upload starts the storage task and saves the resumable session on
 * the record. Temporary compressed and encrypted files are deleted once used or on failure.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using Android.Net;
using Firebase.Storage;
using Ghost.Shared.Util;
using Ghost.Droid.Core;
using Ghost.Droid.Util;

namespace Ghost.Shared.Core
{
    /// <summary>
    /// Built either directly for a new row or through Get from a stored record, then driven by
    /// Transfer, Pause, Resume and Cancel.
    /// </summary>
    public class UploadHandler : ITransferHandler
    {
        /// <summary>
        /// Stages reported through progressEvent. Compress is reported only while a video is being
        /// compressed.
        /// </summary>
        public enum StateEnum
        {
            Compress,
            Transfer,
            Paused,
            Success
        }

        /// <summary>
        /// Base of this handler's error codes. +0 means PrepareFile was called outside Preparing,
        /// +1 means encryption failed, and +2 means Upload was called outside Uploading. +3 means a
        /// storage task already exists, +4 means the upload failed, and +5 and +6 mean a cancel
        /// while preparing and while uploading without a task.
        /// </summary>
        readonly int errorCodeBegin = 5000;
        readonly string title = "Upload";
        public readonly Action<StateEnum, Progress> progressEvent;
        public readonly Action<int> errorEvent;

        readonly File file;
        readonly FireBase firebase;
        readonly EncryptFile encryptFile;
        readonly TransferFileUri fileUri;
        /// <summary>
        /// Supplies the file format and is passed to the video compressor. It is held only by this
        /// handler, not by the record.
        /// </summary>
        readonly FileMeta meta;

        public UploadHandler(int RowID, string rowKey, string srcPath, FileMeta meta, byte[] aesKey, FireBase firebase, Action<StateEnum, Progress> progressEvent, Action<int> errorEvent)
        {
            // The new record starts in Preparing with the source path as its file path, so
            // GetOriginal returns the user's file.
            file = File.Create(RowID, rowKey, string.Empty, File.StateEnum.Preparing, srcPath, aesKey);
            fileUri = new TransferFileUri(rowKey);
            encryptFile = new EncryptFile(file.AESKey);

            this.firebase = firebase;
            this.progressEvent = progressEvent;
            this.errorEvent = errorEvent;
            this.meta = meta;

            Logger.Info(title, "Created UploadHandler", srcPath, rowKey);
        }

        UploadHandler(File file, FileMeta meta, FireBase firebase, Action<StateEnum, Progress> progressEvent, Action<int> errorEvent)
        {
            this.file = file;
            fileUri = new TransferFileUri(file.RowKey);
            encryptFile = new EncryptFile(this.file.AESKey);

            this.firebase = firebase;
            this.progressEvent = progressEvent;
            this.errorEvent = errorEvent;
            this.meta = meta;

            Logger.Info(title, "Read UploadHandler", file.FilePath, file.RowKey);
        }

        /// <summary>
        /// Returns null when no record exists for the row. The meta is supplied by the caller
        /// because the record does not carry it.
        /// </summary>
        public static UploadHandler Get(int RowID, FileMeta meta, FireBase firebase, Action<StateEnum, Progress> progressEvent, Action<int> errorEvent)
        {
            File file = LocalBase.GetInstance().ReadFile(RowID);
            if (file == null) { return null; }
            return new UploadHandler(file, meta, firebase, progressEvent, errorEvent);
        }

        Row.FormatEnum GetFileFormat() { return meta.Format; }

        /// <summary>
        /// Returns false for a file that is already an upload-compressed output, for an animated
        /// GIF, and for any format other than image or video. A still image or any video is
        /// compressible.
        /// </summary>
        bool IsCompressible() 
        {
            if (TransferFileUri.IsUploadCompressed(GetOriginal())) { return false; }

            if (GetFileFormat() == Row.FormatEnum.Image)
            {
                if ((new AnimatedGif(GetOriginal())).IsAnimated()) { return false; }
                return true;
            }
            else if (GetFileFormat() == Row.FormatEnum.Video) { return true; }

            return false;
        }
        string GetOriginal() { return file.FilePath; }
        string GetRowKey() { return file.RowKey; }
        public int GetRowID() { return file.RowID; }
        public byte[] AESKey() { return file.AESKey; }

        public bool IsValid()
        {
            if (file == null) { return false; }
            return true;
        }

        File.StateEnum State
        {
            get { return file.State; }
            set { file.State = value; file.Flush(); }
        }

        /// <summary>
        /// Resumable upload session URI, empty until a progress report carries one. Setting it
        /// flushes the record, so a handler rebuilt by Get can pass it back to Upload.
        /// </summary>
        string Session
        {
            get 
            {
                if (file == null) { return string.Empty; }
                return file.Session; 
            }
            set
            {
                if (file == null) { return; }
                file.Session = value;
                file.Flush();
            }
        }

        StorageTask TransferTask { get; set; }

        /// <summary>
        /// Compresses into dstPath and forwards the compressor's progress as Compress events. On
        /// failure it deletes any partial output and returns false without changing the state.
        /// </summary>
        bool VideoCompress(string srcPath, string dstPath)
        {
            VideoCompressor compressor = new VideoCompressor(srcPath, meta, dstPath, progress => 
            {
                this.progressEvent?.Invoke(UploadHandler.StateEnum.Compress, new Progress(progress));
            });

            Logger.Info(title, "Video Compresss Start", srcPath, dstPath);
            bool success = compressor.Compress();
            Logger.Info(title, "Video Compresss End", srcPath, dstPath);

            if(!success)
            {
                RemoveCompressed();
                Logger.Error(title, "Video Compressed Failed, " + State.ToString(), srcPath, dstPath);
            }
            return success;
        }

        bool ImageCompress(string srcPath,  string dstPath)
        {
            ImageCompressor compressor = new ImageCompressor(srcPath, dstPath);

            Logger.Info(title, "Image Compresss Start", srcPath, dstPath);
            bool success = compressor.Compress();
            Logger.Info(title, "Image Compresss End", srcPath, dstPath);

            if (!success)
            {
                RemoveCompressed();
                Logger.Error(title, "Image Compressed Failed, " + State.ToString(), srcPath, dstPath);
            }
            return success;
        }

        /// <summary>
        /// A compression failure is not fatal. isCompressed stays false and the original is
        /// encrypted instead, so a video whose compression fails is uploaded uncompressed.
        /// </summary>
        bool PrepareFile()
        {
            if (State != File.StateEnum.Preparing)
            {
                errorEvent?.Invoke(errorCodeBegin);
                Logger.Error(title, "PrepareFile Failed Unknown state : " + State.ToString(), GetOriginal(), fileUri.UploadEncryped());
                return false;
            }
            
            bool isCompressed = false;
            if(IsCompressible())
            {
                if(GetFileFormat() == Row.FormatEnum.Video)
                {
                    if (VideoCompress(GetOriginal(), fileUri.UploadCompressed())) { isCompressed = true; }
                }
                else if(GetFileFormat() == Row.FormatEnum.Image)
                {
                    if (ImageCompress(GetOriginal(), fileUri.UploadCompressed())) { isCompressed = true; }
                }
            }

            // A Cancel during compression has already set Remove. Stop here, before encrypting,
            // and drop the compressed output.
            if (State == File.StateEnum.Remove)
            {
                if (isCompressed) { RemoveCompressed(); }
                return false;
            }
            bool encrypted = Encrypt(isCompressed ? fileUri.UploadCompressed() : GetOriginal(), fileUri.UploadEncryped());
            // The compressed copy is only an input to encryption, so it is deleted whether or not
            // encryption succeeded.
            if (isCompressed) { RemoveCompressed(); }
            return encrypted;
        }

        void Upload()
        {
            // Upload requires Uploading and no existing storage task. Either violation discards
            // the record and reports 5002 or 5003.
            if(State != File.StateEnum.Uploading)
            {
                State = File.StateEnum.Remove;
                errorEvent?.Invoke(errorCodeBegin + 2);
                Logger.Error(title, "Wrong State : " + State.ToString(), GetRowKey());
                return;
            }

            if(TransferTask != null)
            {
                State = File.StateEnum.Remove;
                errorEvent?.Invoke(errorCodeBegin + 3);
                Logger.Error(title, "Duplicate Task : " + State.ToString(), GetRowKey());
                return;
            }

            Logger.Info(title, "Start", GetRowKey());
            // An empty saved session starts a fresh upload. Otherwise the saved URI is passed so
            // the storage service continues the earlier session.
            Android.Net.Uri session = Session == string.Empty ? null : Android.Net.Uri.Parse(Session);
            
            Android.Net.Uri filePath = Android.Net.Uri.Parse("file://" + fileUri.UploadEncryped());

            TransferTask = firebase.Upload(filePath, session, progress => // OnProgress
            {
                // Only the first session URI is stored. Later progress reports do not overwrite
                // it.
                if(Session == string.Empty)
                {
                    Android.Net.Uri uploadSession = progress.UploadSessionUri;
                    if(uploadSession != null)
                    {
                        Session = uploadSession.ToString();
                        Logger.Info(title, "Session : " + uploadSession.ToString(), GetRowKey());
                    }
                }
                this.progressEvent?.Invoke(UploadHandler.StateEnum.Transfer, new Progress(progress.BytesTransferred, progress.TotalByteCount));
                Logger.Info(title, "Progress : " + progress.BytesTransferred, GetRowKey());
            },
            snapshot => // onComplete
            {
                // The encrypted copy is deleted before the record becomes Uploaded.
                RemoveEncrypted();
                State = File.StateEnum.Uploaded;
                this.progressEvent?.Invoke(UploadHandler.StateEnum.Success, new Progress(snapshot.BytesTransferred, snapshot.TotalByteCount));
                Logger.Info(title, "Success", GetRowKey());
            },
            snapshot =>
            {
                this.progressEvent?.Invoke(UploadHandler.StateEnum.Paused, new Progress(snapshot.BytesTransferred, snapshot.TotalByteCount));
                Logger.Info(title, "Paused", GetRowKey());
            },
            () => // onFail
            {
                // Failure is final for this record: the encrypted copy is deleted, the state
                // becomes Remove and 5004 is reported.
                RemoveEncrypted();
                State = File.StateEnum.Remove;
                errorEvent?.Invoke(errorCodeBegin + 4);
                Logger.Info(title, "Failure", GetRowKey());
            });

            // firebase.Upload can return null. This is reported as paused at zero, and
            // TransferTask stays null, so Resume goes back through Transfer.
            if(TransferTask == null)
            {
                this.progressEvent?.Invoke(StateEnum.Paused, Progress.CreateZeroPercent());
            }
        }

        bool Encrypt(string srcPath, string dstPath)
        {
            Logger.Info(title, "Encrypt Start", srcPath, dstPath);

            bool success = encryptFile.Encrypt(srcPath, dstPath);

            Logger.Info(title, "Encrypt End : " + success.ToString(), srcPath, dstPath);

            // The partial encrypted output is removed first. If Pause set the cancel flag while
            // still Preparing, the failure is reported as Paused at zero. Otherwise the record is
            // discarded with 5001.
            if (!success)
            {
                RemoveEncrypted();

                if (encryptFile.Cancel && State == File.StateEnum.Preparing)
                {
                    this.progressEvent?.Invoke(StateEnum.Paused, Progress.CreateZeroPercent());
                }
                else
                {
                    State = File.StateEnum.Remove;
                    errorEvent?.Invoke(errorCodeBegin + 1);
                    Logger.Error(title, "Encrypt Failed, " + State.ToString(), srcPath, dstPath);
                }
            }

            return success;
        }

        bool IsEncrypted()
        {
            return System.IO.File.Exists(fileUri.UploadEncryped());
        }

        void RemoveCompressed()
        {
            // Logs an error instead of throwing when the file is absent, so callers can use it
            // without checking first.
            if (System.IO.File.Exists(fileUri.UploadCompressed()))
            {
                System.IO.File.Delete(fileUri.UploadCompressed());
                Logger.Info(title, "Delete Compressed : " + fileUri.UploadCompressed(), GetRowKey());
            }
            else Logger.Error(title, "Delete Compressed : " + fileUri.UploadCompressed(), GetRowKey());
        }

        void RemoveEncrypted()
        {
            if (System.IO.File.Exists(fileUri.UploadEncryped()))
            {
                System.IO.File.Delete(fileUri.UploadEncryped());
                Logger.Info(title, "Delete Encrypted : " + fileUri.UploadEncryped(), GetRowKey());
            }
            else Logger.Error(title, "Delete Encrypted : " + fileUri.UploadEncryped(), GetRowKey());
        }


        public bool Pause()
        {
            // While preparing, this only sets encryptFile.Cancel, which Encrypt reads to report
            // its failure as a pause rather than an error.
            if (State == File.StateEnum.Preparing)
            {
                encryptFile.Cancel = true;
                return true;
            }

            if (State == File.StateEnum.Uploading)
            {
                if (TransferTask != null)
                {
                    TransferTask.Pause(); // with no callback
                    return true;
                }

                Logger.Error(title, "Can't Pause, No Transtask : " + State.ToString(), GetRowKey());
                return false;
            }

            if (State == File.StateEnum.Uploaded)
            {
                this.progressEvent?.Invoke(StateEnum.Success, Progress.CreateHundredPercent());
                Logger.Error(title, "Can't Pause, Already Uploaded : " + State.ToString(), GetRowKey());
                return true;
            }

            Logger.Error(title, "Can't Pause, Unknown State : " + State.ToString(), GetRowKey());
            return false;
        }

        public bool Resume()
        {
            // From Preparing, Transfer reruns compression and encryption from the original file.
            if(State == File.StateEnum.Preparing)
            {
                Transfer();
                return true;
            }

            if (State == File.StateEnum.Uploading)
            {
                if (TransferTask != null)
                {
                    TransferTask.Resume(); // with no callback
                    return true;
                }

                // With no task, for example on a handler rebuilt by Get, Transfer finds the
                // encrypted file and goes straight to Upload.
                Transfer();
                return true;
            }

            if (State == File.StateEnum.Uploaded)
            {
                this.progressEvent?.Invoke(StateEnum.Success, Progress.CreateHundredPercent());
                Logger.Error(title, "Can't Resume, Already Uploaded : " + State.ToString(), GetRowKey());
                return true;
            }

            Logger.Error(title, "Can't Resume, Unknown State : " + State.ToString(), GetRowKey());
            return false;
        }

        public bool Cancel()
        {
            if (State == File.StateEnum.Preparing)
            {
                // Temporary files are deleted and the record is discarded with 5005. The cancel
                // flag is then set so a running encryption stops.
                if (IsCompressible()) { RemoveCompressed(); }
                RemoveEncrypted();
                State = File.StateEnum.Remove;
                errorEvent?.Invoke(errorCodeBegin + 5);

                if(!encryptFile.Cancel)
                {
                    encryptFile.Cancel = true;
                    Logger.Error(title, "Cancel not set", GetRowKey());
                }

                return true;
            }

            if (State == File.StateEnum.Uploading)
            {
                if (TransferTask != null)
                {
                    // Cancelling the storage task runs none of Upload's callbacks, so the record
                    // stays in Uploading.
                    TransferTask.Cancel(); // with no callback
                    return true;
                }

                RemoveEncrypted();
                State = File.StateEnum.Remove;
                errorEvent?.Invoke(errorCodeBegin + 6);
                return true;
            }

            if (State == File.StateEnum.Uploaded)
            {
                Logger.Error(title, "Can't Cancel, Already Uploaded : " + State.ToString(), GetRowKey());
                this.progressEvent?.Invoke(StateEnum.Success, Progress.CreateHundredPercent());
                return true;
            }

            Logger.Error(title, "Can't Cancel, Unknown State : " + State.ToString(), GetRowKey());
            return false;
        }

        /// <summary>
        /// Always returns true, and the real outcome arrives through the events. Uploading with an
        /// existing encrypted file is treated as a resume and skips preparation. Any other case
        /// requires PrepareFile to succeed.
        /// </summary>
        public bool Transfer()
        {
            Task.Factory.StartNew(() =>
            {
                if (State == File.StateEnum.Uploading && IsEncrypted()) { return true; } // Resume

                return PrepareFile();
            }).ContinueWith(task =>
            {
                if (task.Result)
                {
                    // A Cancel that raced with preparation has already set Remove, so the record
                    // must not be moved back to Uploading.
                    if (State == File.StateEnum.Remove) { return; }

                    State = File.StateEnum.Uploading;
                    Upload();
                }
            });
            return true;
        }
    }
}
