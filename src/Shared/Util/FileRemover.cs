/*
 * Provides one shared instance that deletes a file if it is present, returning false when there is
 * nothing to delete.
 */
using System.IO;

namespace Ghost.Shared.Util
{
    public class FileRemover
    {
        static FileRemover instance;

        FileRemover()
        {
        }

        public static FileRemover GetInstance()
        {
            // The instance is created lazily on first call, with no locking around the check.
            if( instance == null )
            {
                instance = new FileRemover();
            }

            return instance;
        }

        public bool Remove( string path )
        {
            FileInfo file = new FileInfo( path );
            if( file.Exists == false )
            {
                return false;
            }

            file.Delete(); 
            return true;
        }
    }
}
