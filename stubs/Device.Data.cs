// Stand-in for the device's data side: the clipboard, and the documents
// provider that the document picker hands files out through (its list kept under HOME).
using System.IO;

namespace Stubs
{
    public static partial class Device
    {
        /// <summary>The clipboard's primary clip (ClipboardManager.PrimaryClip), or null.</summary>
        public static Android.Content.ClipData Clipboard;

        public const string DocumentsAuthority = "com.android.providers.downloads.documents";

        private static readonly object documentsLock = new object();

        private static string DocumentsList => System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile) + "/.documents";

        /// <summary>
        /// Registers a file with the downloads documents provider and returns its document URI,
        /// content://com.android.providers.downloads.documents/document/ID; the same file is also
        /// content://downloads/public_downloads/ID, whose "_data" column is the file's path.
        /// </summary>
        public static Android.Net.Uri AddDocument(string path)
        {
            lock (documentsLock)
            {
                int id = 1000 + (File.Exists(DocumentsList) ? File.ReadAllLines(DocumentsList).Length : 0);
                File.AppendAllText(DocumentsList, id + "\t" + Path.GetFullPath(path) + "\n");
                return Android.Net.Uri.Parse("content://" + DocumentsAuthority + "/document/" + id);
            }
        }

        /// <summary>The file behind a file:// or served content:// URI (picker, FileProvider), or null.</summary>
        public static string FileOf(Android.Net.Uri uri)
        {
            return Android.Content.ContentResolver.LocalPath(uri);
        }

        /// <summary>The file path of a registered document id, or null.</summary>
        public static string DocumentPath(string id)
        {
            lock (documentsLock)
            {
                if (File.Exists(DocumentsList))
                {
                    foreach (string line in File.ReadAllLines(DocumentsList))
                    {
                        string[] parts = line.Split('\t');
                        if (parts[0] == id)
                        {
                            return parts[1];
                        }
                    }
                }
                return null;
            }
        }
    }
}
