using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Ghost.Shared.Core;
using SQLite;

namespace Ghost.Tests
{
    /// <summary>What a device keeps of its friends: its own SQLite file, read as the app wrote it.</summary>
    public sealed partial class Device
    {
        private string Database => Directory.GetFiles(Home, "ghost.db", SearchOption.AllDirectories).Single();

        /// <summary>The device's database, opened read-only while the app may be writing it.</summary>
        private SQLiteConnection ReadDatabase()
        {
            var connection = new SQLiteConnection(Database, SQLiteOpenFlags.ReadOnly);
            connection.BusyTimeout = System.TimeSpan.FromSeconds(5);
            return connection;
        }

        /// <summary>Does the command, then lets the device run until its screen matches (the command's own screen counts).</summary>
        public string DoUntil(string command, string pattern)
        {
            var screen = Do(command);
            return Regex.IsMatch(screen, pattern) ? screen : WaitFor(pattern);
        }

        /// <summary>The stored friends, newest first.</summary>
        public List<Peer> Peers()
        {
            using var connection = ReadDatabase();
            return connection.Query<Peer>("select * from Peer order by Timestamp desc");
        }

        /// <summary>How many rows of the chat with the friend are stored.</summary>
        public int RowCount(string peer)
        {
            using var connection = ReadDatabase();
            return connection.ExecuteScalar<int>("select count(*) from Row where Peer = ?", peer);
        }
    }
}
