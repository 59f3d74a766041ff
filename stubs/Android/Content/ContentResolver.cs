// Stand-in for Android.Content.ContentResolver: answers for file:// URIs, for the app's
// FileProvider (content://*.fileprovider/root/PATH) and for the downloads documents provider
// whose files the document picker registers (Stubs.Device.AddDocument).
using System.IO;
using System.Collections.Generic;
using Android.Database;

namespace Android.Content
{
    public partial class ContentResolver : Java.Lang.Object
    {
        public ContentResolver(Context context)
        {
        }

        /// <summary>The file behind a URI this device can serve, or null.</summary>
        internal static string LocalPath(Android.Net.Uri uri)
        {
            if (uri == null)
            {
                return null;
            }
            if (uri.Scheme == "file")
            {
                return uri.Path;
            }
            if (uri.Scheme != "content")
            {
                return null;
            }
            IList<string> segments = uri.PathSegments;
            if (uri.Authority == Stubs.Device.DocumentsAuthority && segments.Count == 2 && segments[0] == "document")
            {
                return Stubs.Device.DocumentPath(segments[1]);
            }
            if (uri.Authority == "downloads" && segments.Count == 2 && segments[0] == "public_downloads")
            {
                return Stubs.Device.DocumentPath(segments[1]);
            }
            if (uri.Authority != null && uri.Authority.EndsWith(".fileprovider") && segments.Count > 1 && segments[0] == "root")
            {
                return uri.Path.Substring("/root".Length);
            }
            return null;
        }

        /// <summary>
        /// One row for a served content URI with the asked columns the provider has (_display_name,
        /// _size, mime_type; _data for content://downloads/...); others are left out. Null for other URIs.
        /// </summary>
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            string path = uri.Scheme == "content" ? LocalPath(uri) : null;
            if (path == null || !System.IO.File.Exists(path))
            {
                return null;
            }
            var values = new Dictionary<string, object>
            {
                { "_display_name", System.IO.Path.GetFileName(path) },
                { "_size", new FileInfo(path).Length },
            };
            if (uri.Authority != null && !uri.Authority.EndsWith(".fileprovider"))
            {
                values["mime_type"] = GetType(uri);
            }
            if (uri.Authority == "downloads")
            {
                values["_data"] = path;
            }
            var columns = new List<string>();
            var row = new List<object>();
            foreach (string column in projection ?? new List<string>(values.Keys).ToArray())
            {
                if (values.ContainsKey(column))
                {
                    columns.Add(column);
                    row.Add(values[column]);
                }
            }
            var cursor = new MatrixCursor(columns.ToArray());
            cursor.AddRow(row.ToArray());
            return cursor;
        }

        /// <summary>The MIME type of a served content URI by its file's extension; null for other URIs.</summary>
        public string GetType(Android.Net.Uri uri)
        {
            string path = uri.Scheme == "content" ? LocalPath(uri) : null;
            if (path == null)
            {
                return null;
            }
            string extension = System.IO.Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
            return Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension) ?? "application/octet-stream";
        }

        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            string path = LocalPath(uri);
            if (path == null || !System.IO.File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException("No content provider: " + uri);
            }
            return new FileStream(path, FileMode.Open, FileAccess.Read);
        }

        /// <summary>Opens the URI's file for writing from its start, as mode "w" does.</summary>
        public Stream OpenOutputStream(Android.Net.Uri uri)
        {
            string path = LocalPath(uri);
            if (path == null)
            {
                throw new Java.IO.FileNotFoundException("No content provider: " + uri);
            }
            try
            {
                return new FileStream(path, FileMode.Create, FileAccess.Write);
            }
            catch (IOException e)
            {
                throw new Java.IO.FileNotFoundException(e.Message);
            }
        }
    }
}
