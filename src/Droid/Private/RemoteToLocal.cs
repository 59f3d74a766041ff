/*
 * Copies the content behind a source URI into a local file at the destination URI's path, through
 * the app's ContentResolver. Save replaces any existing file, streams the bytes asynchronously and
 * returns true on success. A Java.Lang.Exception during the work gives false, while other
 * exception types reach the awaiting caller.
 */
using Android.Content;
using Android.Net;
using Java.IO;
using System.IO;
using System.Threading.Tasks;

namespace Ghost.Droid.Private
{
    public class RemoteToLocal
    {
        private readonly Uri srcUri;
        private readonly Uri dstUri;
        public RemoteToLocal(Uri srcUri, Uri dstUri)
        {
            this.srcUri = srcUri;
            this.dstUri = dstUri;
        }

        public async Task<bool> Save()
        {
            try
            {
                var context = App.GetInstance().BaseContext;
                // dstUri must carry a file path, because the file is created from dstUri.Path
                // before a stream is opened on the same URI.
                Java.IO.File localFile = new Java.IO.File(dstUri.Path);

                if (localFile.Exists())
                {
                    localFile.Delete();
                }
                localFile.CreateNewFile();
                using (Stream inputStream = context.ContentResolver.OpenInputStream(srcUri))
                using (Stream outputStream = context.ContentResolver.OpenOutputStream(dstUri))
                {
                    await inputStream.CopyToAsync(outputStream);
                }

                return true;
            }
            catch (Java.Lang.Exception)
            {
                return false;
            }
        }
    }
}
