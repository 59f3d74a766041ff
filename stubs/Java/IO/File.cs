// Stand-in for Java.IO.File: a path name on the device's file system, checked and changed through
// System.IO as java.io.File does it.
namespace Java.IO
{
    public partial class File : Java.Lang.Object
    {
        private readonly string path;

        public File(string pathname)
        {
            path = Normalize(pathname);
        }

        public File(File parent, string child) : this(parent.Path + "/" + child)
        {
        }

        public File(string parent, string child) : this(parent + "/" + child)
        {
        }

        private static string Normalize(string p)
        {
            while (p.Contains("//"))
            {
                p = p.Replace("//", "/");
            }
            return p.Length > 1 && p.EndsWith("/") ? p.Substring(0, p.Length - 1) : p;
        }

        public string Path => path;

        public string AbsolutePath => System.IO.Path.GetFullPath(path);

        public string Name => path.Substring(path.LastIndexOf('/') + 1);

        public bool Exists()
        {
            return System.IO.File.Exists(path) || System.IO.Directory.Exists(path);
        }

        /// <summary>The file's size in bytes; 0 when it does not exist or is a directory.</summary>
        public long Length()
        {
            return System.IO.File.Exists(path) ? new System.IO.FileInfo(path).Length : 0;
        }

        /// <summary>Deletes the file or the empty directory; false when nothing was deleted.</summary>
        public bool Delete()
        {
            try
            {
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                    return true;
                }
                if (System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.Delete(path, false);
                    return true;
                }
            }
            catch (System.IO.IOException)
            {
            }
            return false;
        }

        /// <summary>Creates an empty file; false when the name exists, IOException when the folder is missing.</summary>
        public bool CreateNewFile()
        {
            if (Exists())
            {
                return false;
            }
            try
            {
                using (new System.IO.FileStream(path, System.IO.FileMode.CreateNew))
                {
                }
                return true;
            }
            catch (System.IO.IOException e)
            {
                throw new IOException(e.Message);
            }
        }

        /// <summary>Creates the directory and its missing parents; false when it already exists or cannot be made.</summary>
        public bool Mkdirs()
        {
            if (Exists())
            {
                return false;
            }
            try
            {
                System.IO.Directory.CreateDirectory(path);
                return true;
            }
            catch (System.IO.IOException)
            {
                return false;
            }
        }

        public override string ToString()
        {
            return path;
        }

        public override bool Equals(object obj)
        {
            return obj is File other && other.path == path;
        }

        public override int GetHashCode()
        {
            return path.GetHashCode();
        }
    }
}
