/*
 * Creates empty output files for photo, video and audio capture. A prefix plus the local time to
 * the second is turned into a path by TransferFileUri, and the extension is appended. Failures are
 * logged and return null, which BottomView checks before launching capture.
 */
using Android.Net;
using Java.IO;
using File = Java.IO.File;
using System;

using Ghost.Shared.Util;
using Ghost.Shared.Core;

namespace Ghost.Droid.Private
{
    public class TempFile
    {
        private File CreateFile(string prefix, string extension)
        {
            try
            {
                // Two calls with the same prefix within one second get the same name, so the
                // second call deletes and recreates the first file.
                string baseName = String.Format("{0}_{1}", prefix, DateTime.Now.ToString("yyyyMMdd_HHmmss"));
                File f = new File(Android.Net.Uri.Parse("file://" + new TransferFileUri(baseName).UploadSource()).Path + "." + extension);

                if (f.Exists())
                {
                    f.Delete();
                }
                f.CreateNewFile();

                return f;
            }
            catch (Exception e)
            {
                Logger.Write("exception " + e.ToString());
                return null;
            }
        }
        public File CreateVideo()
        {
            return CreateFile("VIDEO", "mp4");
        }
        public File CreateSound()
        {
            return CreateFile("AUDIO", "aac");
        }
        public File CreateCapture()
        {
            return CreateFile("IMAGE", "jpg");
        }
    }
}
