/*
 * Defines the three records LocalBase stores (Peer, Row and File) together with the rules that
 * decide how each one is saved. Each Create factory starts a record at ID -1. Flush passes the
 * record to FlushCore, which deletes it when its state is Remove, inserts it while ID is -1, and
 * otherwise updates it, logging any failure under the type's title. Row also reports which user
 * actions its format, flow and state allow, and it stamps StartedTime when it becomes Seen.
 */
using System;
using SQLite;
using Ghost.Shared.Util;
using Ghost.Shared.Core;
using System.IO;
using System.Collections.Generic;

namespace Ghost.Shared.Core
{
    public class Peer
    {
        /// <summary>
        /// Tag passed to Logger for read and flush failures.
        /// </summary>
        private static readonly string title = "Peer";

        /// <summary>
        /// Set by LocalBase after an insert; -1 marks a peer that is not yet in the database.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string PeerID { get; set; }
        public string Profile { get; set; }
        public FlowEnum Flow { get; set; }
        public long Timestamp { get; set; }
        public StateEnum State { get; set; }
        public string Public { get; set; }
        public string Private { get; set; }

        public enum FlowEnum
        {
            InBound = 0,
            OutBound = 1,
        };

        public enum StateEnum
        {
            Outvite = 0,  // Initial state
            Invite = 1,  // Invitation success
            Remove = 2,   // Remove from ghost
        };

        public Peer()
        {
        }

        /// <summary>
        /// Builds a peer in the Outvite state and saves it at once; on success ID holds the new
        /// key, on failure it stays -1 and the error is logged, and the peer is returned either
        /// way.
        /// </summary>
        public static Peer Create(string peerID, string profile, long timestamp, FlowEnum flow,
            string privateKey, string publicKey)
        {
            Peer peer = new Peer
            {
                ID = -1,
                PeerID = peerID,
                Profile = profile,
                Timestamp = timestamp,
                Flow = flow,
                State = StateEnum.Outvite,
                Private = privateKey,
                Public = publicKey
            };

            peer.Flush();

            return peer;
        }

        /// <summary>
        /// Same as the other Create but with the caller's starting state; passing Remove makes
        /// Flush attempt a delete, which matches no record for ID -1 and reports failure.
        /// </summary>
        public static Peer Create(string peerID, string profile, long timestamp, FlowEnum flow, StateEnum state, string privateKey, string publicKey)
        {
            Peer peer = new Peer
            {
                ID = -1,
                PeerID = peerID,
                Profile = profile,
                Timestamp = timestamp,
                Flow = flow,
                State = state,
                Private = privateKey,
                Public = publicKey
            };

            peer.Flush();

            return peer;
        }

        /// <summary>
        /// Returns the newest stored peer with this PeerID, or null after logging the miss.
        /// </summary>
        public static Peer Read(string peerID)
        {
            Peer peer = LocalBase.GetInstance().ReadPeer(peerID);
            if (peer == null)
            {
                Logger.Error(title, "Read failed : " + peerID);
            }

            return peer;
        }

        /// <summary>
        /// The Remove check runs first, so a peer in Remove state is always sent to delete; for any
        /// other state, ID -1 selects insert and any other ID selects update.
        /// </summary>
        private bool FlushCore()
        {
            if (this.State == Peer.StateEnum.Remove)
            {
                return LocalBase.GetInstance().RemovePeer(this);
            }

            if (this.ID == -1)
            {
                return LocalBase.GetInstance().WritePeer(this);
            }

            return LocalBase.GetInstance().UpdatePeer(this);
        }

        /// <summary>
        /// Saves through FlushCore and logs the ID, profile and PeerID when the database call
        /// reports failure; the result is returned unchanged.
        /// </summary>
        public bool Flush()
        {
            bool result = FlushCore();

            if (result == false)
            {
                Logger.Error(title, "Flush failed, " + this.ID + ", " + this.Profile, this.PeerID);
            }

            return result;
        }
    }

    public class Row
    {
        private static readonly string title = "Row";

        /// <summary>
        /// Stays -1 until the row is inserted; FlushCore and RowList both treat -1 as not yet
        /// stored.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        /// <summary>
        /// ReadRow and ReadAllRow filter on this column.
        /// </summary>
        public string Peer { get; set; }
        public FormatEnum Format { get; set; }
        public string RowKey { get; set; } //Finger print
        public string Contents { get; set; } // Message text, or FileMeta JSON for storage formats
        public long Timestamp { get; set; }
        public FlowEnum Flow { get; set; }
        /// <summary>
        /// Backing field, so that the State setter can act on every assignment.
        /// </summary>
        private StateEnum state;
        public StateEnum State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;

                // Entering Seen stamps StartedTime with the current UTC milliseconds since 1970.
                // SQLite-net also sets State when loading a row, but sets StartedTime after it,
                // so the stored StartedTime replaces this stamp.
                if (state == StateEnum.Seen)
                {
                    DateTime now = DateTime.Now;
                    now = now.ToUniversalTime();
                    StartedTime = (long)(now.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds);
                }
            }
        }
        public bool Pin { get; set; }
        public long StartedTime { get; set; }

        

        public enum FlowEnum
        {
            InBound = 0,
            OutBound = 1,
        };

        public enum FormatEnum
        {
            Text = 0,
            Image = 1,
            Video = 2,
            Audio = 3,
            File = 4,
        };

        /// <summary>
        /// Order matters: IsOpenable, IsCancelable and IsResumeable compare states with &lt; and
        /// &lt;=, so Failed, Paused and Flowing must stay below Completed.
        /// </summary>
        public enum StateEnum
        {
            Failed = 0,  // Failed to send or receive file
            Paused = 1,  // Paused by user or outbound's destroy, Temporary exit
            Flowing = 2,   // flowing...
            Completed = 3,   // Completed to send or COMPLETED file

            Seen = 4,
            Alone = 5,
            Remove = 6,   // Removed to view or destroy flow row
        };

        public Row()
        {
        }

        /// <summary>
        /// Builds a row with Pin false and saves it at once. Because the initializer sets State, a
        /// row created as Seen has StartedTime stamped; after a failed save ID stays -1 and the row
        /// is still returned.
        /// </summary>
        public static Row Create(string peer, FormatEnum format, string rowKey, string contents, long timestamp, FlowEnum flow, StateEnum state)
        {
            Row row = new Row
            {
                ID = -1,
                Peer = peer,
                Format = format,
                RowKey = rowKey,
                Contents = contents,
                Timestamp = timestamp,
                Flow = flow,
                State = state,
                Pin = false,
            };

            row.Flush();

            return row;
        }

        /// <summary>
        /// Same fields as Create but nothing is written; ID stays -1 until the row is flushed alone
        /// or in a batch.
        /// </summary>
        public static Row CreateMem (string peer, FormatEnum format, string rowKey, string contents, long timestamp, FlowEnum flow, StateEnum state)
        {
            Row row = new Row
            {
                ID = -1,
                Peer = peer,
                Format = format,
                RowKey = rowKey,
                Contents = contents,
                Timestamp = timestamp,
                Flow = flow,
                State = state,
                Pin = false,
            };

            return row;
        }

        /// <summary>
        /// Inserts every row in one transaction through LocalBase.WriteRow, skipping the Remove and
        /// ID checks of the instance Flush, so each row is treated as new.
        /// </summary>
        public static bool Flush(List<Row> list)
        {
            return LocalBase.GetInstance().WriteRow(list);
        }

        /// <summary>
        /// Returns the latest stored row for this peer and key, or null after logging.
        /// </summary>
        public static Row Read(string peer, string rowKey)
        {
            Row row = LocalBase.GetInstance().ReadRow(peer, rowKey);
            if (row == null)
            {
                Logger.Error(title, "Read failed : " + peer, rowKey);
            }

            return row;
        }

        /// <summary>
        /// Returns the row with this primary key, or null after logging.
        /// </summary>
        public static Row Read(int ID)
        {
            Row row = LocalBase.GetInstance().ReadRow(ID);
            if (row == null)
            {
                Logger.Error(title, "Read failed : " , ID.ToString());
            }

            return row;
        }

        public bool IsTextFormat()
        {
            if (this.Format == FormatEnum.Text)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Audio, Image, File and Video count as storage; together with Text this covers all five
        /// formats, so every row is either text or storage.
        /// </summary>
        public bool IsStorageFormat()
        {
            if (this.Format == FormatEnum.Audio ||
                this.Format == FormatEnum.Image ||
                this.Format == FormatEnum.File ||
                this.Format == FormatEnum.Video)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Remove comes first, then ID -1 means insert and any other ID means update; a Remove row
        /// that was never stored finds nothing to delete and fails.
        /// </summary>
        private bool FlushCore()
        {
            if (this.State == StateEnum.Remove)
            {
                return LocalBase.GetInstance().RemoveRow(this);
            }

            if (this.ID == -1)
            {
                return LocalBase.GetInstance().WriteRow(this);
            }
            
            return LocalBase.GetInstance().UpdateRow(this);
        }

        /// <summary>
        /// Saves through FlushCore and logs the ID, peer and row key when the database call fails.
        /// </summary>
        public bool Flush()
        {
            bool result = FlushCore();
            
            if (result == false)
            {
                Logger.Error(title, "Flush failed, " + this.ID + ", " + this.Peer, this.RowKey);
            }

            return result;
        }

        /// <summary>
        /// Only storage formats can be opened. An inbound row must have reached Completed or a
        /// later state (Seen, Alone, Remove), while outbound rows skip the state check. For
        /// example, an inbound Image in Flowing gives false, and the same Image in Seen gives true.
        /// </summary>
        public bool IsOpenable()
        {
            if (Flow == FlowEnum.InBound && State < StateEnum.Completed)
            {
                // inbound row not yet completed
                return false;
            }

            switch (this.Format)
            {
                case FormatEnum.Audio:
                    return true;
                case FormatEnum.File:
                    return true;
                case FormatEnum.Image:
                    return true;
                case FormatEnum.Video:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Storage rows can be cancelled while Failed, Paused or Flowing; text rows only when
        /// outbound and Failed or Paused. Completed and later states never qualify.
        /// </summary>
        public bool IsCancelable()
        {
            if (IsStorageFormat())
            {
                if (State <= StateEnum.Flowing)
                {
                    return true;
                }
            }
            else if (IsTextFormat())
            {
                if (Flow == FlowEnum.OutBound && State <= StateEnum.Paused)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only Failed or Paused rows can resume: outbound text can be re-sent, storage rows of
        /// either flow can resume, and inbound text never can.
        /// </summary>
        public bool IsResumeable()
        {
            if (State <= StateEnum.Paused)
            {
                if (Format == FormatEnum.Text && Flow == FlowEnum.OutBound)
                {
                    return true;  //only resend
                }

                if (IsStorageFormat())
                {
                    return true;
                }
            }

            return false;
        }
    }

    public class File
    {
        private static readonly string title = "File";

        /// <summary>
        /// Stays -1 until WriteFile stores the generated key.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        /// <summary>
        /// The column that File.Read and LocalBase.ReadFile search on.
        /// </summary>
        public int RowID { get; set; }
        public String RowKey { get; set; }
        public String Session { get; set; }
        public StateEnum State { get; set; }
        public String FilePath { get; set; }
        public byte[] AESKey { get; set; }

        public enum StateEnum
        {
            Preparing,
            Uploading,
            Uploaded,
            Downloading,
            Downloaded,
            Decrypted,

            Remove
        };

        public File()
        {
        }

        /// <summary>
        /// Builds a file record and saves it at once; check ID afterwards, since a failed save
        /// leaves -1 and only logs the error.
        /// </summary>
        public static File Create(int rowID, string rowKey, string session, StateEnum state, string filePath, byte[] aesKey)
        {
            File file = new File
            {
                ID = -1,
                RowID = rowID,
                RowKey = rowKey,
                Session = session,
                State = state,
                FilePath = filePath,
                AESKey = aesKey
            };

            file.Flush();

            return file;
        }

        /// <summary>
        /// Finds the file by its RowID column rather than File.ID; returns null after logging.
        /// </summary>
        public static File Read(int rowID)
        {
            File file = LocalBase.GetInstance().ReadFile(rowID);
            if (file == null)
            {
                Logger.Error(title, "Read failed", rowID.ToString());
            }

            return file;
        }

        /// <summary>
        /// Same decision as Row and Peer: Remove deletes, ID -1 inserts, and any other ID updates.
        /// </summary>
        private bool FlushCore()
        {
            if (this.State == StateEnum.Remove)
            {
                return LocalBase.GetInstance().RemoveFile(this);
            }

            if (this.ID == -1)
            {
                return LocalBase.GetInstance().WriteFile(this);
            }

            return LocalBase.GetInstance().UpdateFile(this);
        }

        /// <summary>
        /// Logs the ID and row key on failure and returns the result unchanged.
        /// </summary>
        public bool Flush()
        {
            bool result = FlushCore();

            if (result == false)
            {
                Logger.Error(title, "Flush failed, " + this.ID, this.RowKey);
            }

            return result;
        }
    }

}
