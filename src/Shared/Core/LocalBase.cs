/*
 * Stores File, Row and Peer records in one SQLite database file through SQLite-net, behind a
 * single shared instance. GetInstance builds that instance on first use and creates any missing
 * tables. Every later call opens its own connection to the same file, runs one statement or
 * transaction, and disposes the connection before returning. Writers open the file read-write with
 * create allowed, while readers open it read-only, so GetInstance must create the file before any
 * read. Inserts copy the new key back onto the object, and the Flush methods of Peer, Row and File
 * use that key to choose between insert and update.
 */
using System;
using System.IO;
using System.Collections.Generic;
using SQLite;
using Android.OS;
using Ghost.Shared.Util;

namespace Ghost.Shared.Core
{
    public class LocalBase
    {

        /// <summary>
        /// The one shared instance; it stays null until the first GetInstance call.
        /// </summary>
        private static LocalBase instance;

        /// <summary>
        /// Private, so GetInstance is the only way to obtain an object.
        /// </summary>
        private LocalBase()
        {
        }

        /// <summary>
        /// Creates the instance and its tables on the first call only; every later call returns the
        /// same object without touching the tables.
        /// </summary>
        public static LocalBase GetInstance()
        {
            if (instance == null)
            {
                instance = new LocalBase();
                instance.CreateTables();
            }

            return instance;
        }

        /// <summary>
        /// Joins the app's personal folder with the fixed file name; each connection in this class
        /// calls it again rather than keeping the path.
        /// </summary>
        private string CreatePath()
        {
            string dbName = "ghost.db";
            string folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string filename = Path.Combine(folderPath, dbName);

            return filename;
        }

        /// <summary>
        /// Creates the File, Row and Peer tables when they are missing. Table names come from
        /// typeof(T).Name, the name SQLite-net uses by default and the one the hand-written queries
        /// below build in, so renaming a type changes the table every query reads.
        /// </summary>
        private void CreateTables()
        {
            // Opened with the write flags, which include Create, so the database file itself is
            // made here on first run.
            using (var connection = new SQLiteConnection(CreatePath(), GetWriteFlag()))
            {

                string fileTableName = typeof(File).Name;
                if (!TableExists(fileTableName, connection))
                {
                    connection.CreateTable<File>();
                }


                string rowTableName = typeof(Row).Name;
                if (!TableExists(rowTableName, connection))
                {
                    connection.CreateTable<Row>();
                }

                string peerTableName = typeof(Peer).Name;
                if (!TableExists(peerTableName, connection))
                {
                    connection.CreateTable<Peer>();
                }
            }
        }

        /// <summary>
        /// Counts sqlite_master entries of type 'table' with the given name, which is bound as a
        /// parameter; a count of exactly 1 means the table is present.
        /// </summary>
        private bool TableExists(string name, SQLiteConnection connection)
        {
            var query = @"SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = ?";
            var command = connection.CreateCommand(query, name);

            return command.ExecuteScalar<int>() == 1;
        }

        /// <summary>
        /// Read-only without Create, so opening fails if the file does not exist yet; reaching
        /// these readers through GetInstance creates the file first.
        /// </summary>
        private SQLiteOpenFlags GetReadFlag()
        {
            return SQLiteOpenFlags.ReadOnly;
        }

        /// <summary>
        /// FullMutex serializes use of each connection across threads; ReadWrite with Create lets
        /// the first writer make the file.
        /// </summary>
        private SQLiteOpenFlags GetWriteFlag()
        {
            return SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create;
        }

        /// <summary>
        /// Updates the record whose key matches row.ID; returns true only when exactly one record
        /// changed, so a row never stored (ID -1) gives false.
        /// </summary>
        public bool UpdateRow(Row row)
        {
            using (SQLiteConnection connection = new SQLiteConnection(CreatePath(), GetWriteFlag()))
            {

                if (connection.Update(row) != 1)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Inserts a new row and, on success, stores the generated key in row.ID so a later
        /// Row.Flush updates it instead of inserting again.
        /// </summary>
        public bool WriteRow(Row row)
        {
            using (SQLiteConnection connection = new SQLiteConnection(CreatePath(), GetWriteFlag()))
            {

                if (connection.Insert(row) != 1)
                {
                    return false;
                }

                // last_insert_rowid is tracked per connection, so it must run on this same
                // connection right after the insert to return this row's key.
                int key = connection.ExecuteScalar<int>("SELECT last_insert_rowid()");

                row.ID = key;

                return true;
            }
        }

        /// <summary>
        /// Inserts every row of the list inside one transaction, giving each its new key as the
        /// single-row WriteRow does. If an insert reports other than one row, the rows already
        /// inserted are committed, the rest keep their old ID, and false is returned. An empty list
        /// commits nothing and returns true.
        /// </summary>
        public bool WriteRow(List<Row> list)
        {
            using (SQLiteConnection connection = new SQLiteConnection(CreatePath(), GetWriteFlag()))
            {

                connection.BeginTransaction();
                foreach (Row row in list)
                {
                    if (connection.Insert(row) != 1)
                    {
                        connection.Commit();
                        return false;
                    }

                    int key = connection.ExecuteScalar<int>("SELECT last_insert_rowid()");

                    row.ID = key;
                }
                connection.Commit();



                return true;
            }
        }

        /// <summary>
        /// When several rows share this peer and key, the highest ID, the latest inserted, is
        /// returned; no match gives null.
        /// </summary>
        public Row ReadRow(string peer, string rowKey)
        {
            using (SQLiteConnection connection = new SQLiteConnection(CreatePath(), GetReadFlag()))
            {
                string tableName = typeof(Row).Name;
                var query = "select * from " + tableName + " where Peer = ? and RowKey = ? order by ID desc limit 1";

                List<Row> list = connection.Query<Row>(query, peer, rowKey);
                if (list.Count == 0)
                {
                    return null;
                }

                return list[0];
            }
        }

        /// <summary>
        /// Returns the row whose primary key is rowID, or null when none exists.
        /// </summary>
        public Row ReadRow(int rowID)
        {
            using (SQLiteConnection connection = new SQLiteConnection(CreatePath(), GetReadFlag()))
            {
                string tableName = typeof(Row).Name;
                var query = "select * from " + tableName + " where ID = " + rowID;

                List<Row> list = connection.Query<Row>(query);
                if (list.Count == 0)
                {
                    return null;
                }

                return list[0];
            }
        }

        /// <summary>
        /// Returns the most recently inserted peer with this PeerID, or null.
        /// </summary>
        public Peer ReadPeer(string peerID)
        {
            using (SQLiteConnection connection = new SQLiteConnection(CreatePath(), GetReadFlag()))
            {
                string tableName = typeof(Peer).Name;
                var query = "select * from " + tableName + " where PeerID = ? order by ID desc limit 1";

                List<Peer> list = connection.Query<Peer>(query, peerID);
                if (list.Count == 0)
                {
                    return null;
                }

                return list[0];
            }
        }

        /// <summary>
        /// Returns all peers with the newest Timestamp first; an empty table gives null rather than
        /// an empty list, so callers must check for null.
        /// </summary>
        public List<Peer> ReadAllPeer()
        {
            using (SQLiteConnection connection = new SQLiteConnection(CreatePath(), GetReadFlag()))
            {
                string tableName = typeof(Peer).Name;
                var query = "select * from " + tableName + " order by Timestamp desc";

                List<Peer> list = connection.Query<Peer>(query);
                if (list.Count == 0)
                {
                    return null;
                }

                return list;
            }
        }

        /// <summary>
        /// Inserts the peer and writes the generated key back into peer.ID, as WriteRow does.
        /// </summary>
        public bool WritePeer(Peer peer)
        {
            using (SQLiteConnection connection = new SQLiteConnection(CreatePath(), GetWriteFlag()))
            {

                if (connection.Insert(peer) != 1)
                {
                    return false;
                }

                int key = connection.ExecuteScalar<int>("SELECT last_insert_rowid()");

                peer.ID = key;

                return true;
            }
        }

        /// <summary>
        /// Updates by peer.ID; true only when exactly one record changed.
        /// </summary>
        public bool UpdatePeer(Peer peer)
        {
            using (SQLiteConnection connection = new SQLiteConnection(CreatePath(), GetWriteFlag()))
            {

                if (connection.Update(peer) != 1)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Deletes the record whose primary key equals peer.ID; false when no record has that key.
        /// </summary>
        public bool RemovePeer(Peer peer)
        {
            using (SQLiteConnection connection = new SQLiteConnection(CreatePath(), GetWriteFlag()))
            {
                if (connection.Delete(peer) != 1)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// ExecuteNonQuery gives the number of rows deleted, so this returns true when at least one
        /// peer was removed; an empty table gives false.
        /// </summary>
        public bool RemoveAllPeer()
        {
            using (SQLiteConnection connection = new SQLiteConnection(CreatePath(), GetWriteFlag()))
            {
                string tableName = typeof(Peer).Name;
                var query = "delete from " + tableName;

                int result = connection.CreateCommand(query).ExecuteNonQuery();
                if (result < 1)
                {
                    return false;
                }

                return true;
            }
        }


        /// <summary>
        /// Returns every row for the peer with the newest Timestamp first, or null when the peer
        /// has none.
        /// </summary>
        public List<Row> ReadAllRow(string peer)
        {
            using (SQLiteConnection connection = new SQLiteConnection(CreatePath(), GetReadFlag()))
            {
                string tableName = typeof(Row).Name;

                var query = "select * from " + tableName + " where Peer = ? order by Timestamp desc";

                List<Row> list = connection.Query<Row>(query, peer);
                if (list.Count == 0)
                {
                    return null;
                }

                return list;
            }
        }

        /// <summary>
        /// Deletes by row.ID; a row still at ID -1 matches nothing and gives false.
        /// </summary>
        public bool RemoveRow(Row row)
        {
            using (SQLiteConnection connection = new SQLiteConnection(CreatePath(), GetWriteFlag()))
            {
                if (connection.Delete(row) != 1)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// True when at least one row for this peer was deleted; zero deleted rows report false.
        /// </summary>
        public bool RemoveAllRow(string peer)
        {
            using (SQLiteConnection connection = new SQLiteConnection(CreatePath(), GetWriteFlag()))
            {
                string tableName = typeof(Row).Name;

                var query = "delete from " + tableName + " where Peer = ?";

                int result = connection.CreateCommand(query, peer).ExecuteNonQuery();
                if (result < 1)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Updates by file.ID; true only when exactly one record changed.
        /// </summary>
        public bool UpdateFile(File file)
        {
            using (SQLiteConnection connection = new SQLiteConnection(CreatePath(), GetWriteFlag()))
            {

                if (connection.Update(file) != 1)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Inserts the file record and copies the generated key into file.ID.
        /// </summary>
        public bool WriteFile(File file)
        {
            using (SQLiteConnection connection = new SQLiteConnection(CreatePath(), GetWriteFlag()))
            {

                if (connection.Insert(file) != 1)
                {
                    return false;
                }

                int key = connection.ExecuteScalar<int>("SELECT last_insert_rowid()");

                file.ID = key;

                return true;
            }
        }

        /// <summary>
        /// Matches the File table's RowID column, the value given as rowID to File.Create, not
        /// File.ID; returns the first match in query order, or null.
        /// </summary>
        public File ReadFile(int rowID)
        {
            using (SQLiteConnection connection = new SQLiteConnection(CreatePath(), GetReadFlag()))
            {
                string tableName = typeof(File).Name;
                var query = "select * from " + tableName + " where RowID = " + rowID;

                List<File> list = connection.Query<File>(query);
                if (list.Count == 0)
                {
                    return null;
                }

                return list[0];
            }
        }

        /// <summary>
        /// Deletes by file.ID; false when no record has that key.
        /// </summary>
        public bool RemoveFile(File file)
        {
            using (SQLiteConnection connection = new SQLiteConnection(CreatePath(), GetWriteFlag()))
            {
                if (connection.Delete(file) != 1)
                {
                    return false;
                }

                return true;
            }
        }
    }
}
