/*
 * Maps a row key to file paths under the user's Personal folder, in upload/encrypt, upload/source,
 * upload/compressed, download/encrypt or download/decrypt. Each call creates the folder if needed,
 * and the file name is the key.
 */
using System;
using System.IO;

namespace Ghost.Shared.Core
{
    public class TransferFileUri
    {
        private readonly string key;

        public TransferFileUri(string key)
        {
            this.key = key;
        }

        public string GetKey()
        {
            return key;
        }

        public string UploadEncryped()
        {
            return CreateUri("upload/encrypt");
        }

        public string UploadSource()
        {
            return CreateUri("upload/source");
        }

        public string UploadCompressed()
        {
            return CreateUri("upload/compressed");
        }

        public string Download()
        {
            return CreateUri("download/encrypt");
        }

        public string DownloadDecrypted()
        {
            return CreateUri("download/decrypt");
        }

        private string CreateUri(string subDirPath)
        {
            // Has the side effect of creating the directory even when only the path is wanted.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/" + subDirPath;
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return path + "/" + key;
        }

        /// <summary>
        /// Splits on '/' only. It checks that the last two folders are upload then compressed, as
        /// in ".../upload/compressed/key".
        /// </summary>
        public static bool IsUploadCompressed(string srcPath)
        {
            var parts = srcPath.Split('/');
            var count = parts.Length;
            if (count < 3)
                return false;

            var parentDir = parts[count - 2];
            var grandParentDir = parts[count - 3];
            if (parentDir == "compressed" && grandParentDir == "upload")
                return true;

            return false;
        }
    }
}
