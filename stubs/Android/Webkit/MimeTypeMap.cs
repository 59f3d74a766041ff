// Stand-in for Android.Webkit.MimeTypeMap: MIME types of common file extensions from a plain table.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Android.Webkit
{
    public partial class MimeTypeMap : Java.Lang.Object
    {
        /// <summary>
        /// Only these extensions are known, and any other gives null, whereas Android's own table
        /// knows many more types.
        /// </summary>
        private static readonly Dictionary<string, string> types = new Dictionary<string, string>
        {
            { "jpg", "image/jpeg" }, { "jpeg", "image/jpeg" }, { "png", "image/png" }, { "gif", "image/gif" },
            { "bmp", "image/bmp" }, { "webp", "image/webp" },
            { "mp4", "video/mp4" }, { "3gp", "video/3gpp" }, { "webm", "video/webm" }, { "mkv", "video/x-matroska" },
            { "m4a", "audio/mp4" }, { "aac", "audio/aac" }, { "amr", "audio/amr" }, { "mp3", "audio/mpeg" },
            { "wav", "audio/x-wav" }, { "ogg", "audio/ogg" },
            { "pdf", "application/pdf" }, { "txt", "text/plain" }, { "html", "text/html" }, { "htm", "text/html" },
            { "csv", "text/comma-separated-values" }, { "xml", "text/xml" },
            { "doc", "application/msword" }, { "docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { "xls", "application/vnd.ms-excel" }, { "xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { "ppt", "application/vnd.ms-powerpoint" }, { "pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
            { "zip", "application/zip" }, { "apk", "application/vnd.android.package-archive" },
        };

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        /// <summary>The type registered for the extension (lower case, without the dot), or null.</summary>
        public string GetMimeTypeFromExtension(string extension)
        {
            return extension != null && types.TryGetValue(extension, out string type) ? type : null;
        }

        /// <summary>The extension of the URL's last segment, or "" when it has none or odd characters.</summary>
        public static string GetFileExtensionFromUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return string.Empty;
            }
            int cut = url.LastIndexOf('#');
            if (cut >= 0)
            {
                url = url.Substring(0, cut);
            }
            cut = url.LastIndexOf('?');
            if (cut >= 0)
            {
                url = url.Substring(0, cut);
            }
            string name = url.Substring(url.LastIndexOf('/') + 1);
            int dot = name.LastIndexOf('.');
            if (name.Length > 0 && dot >= 0 && Regex.IsMatch(name, @"^[a-zA-Z_0-9\.\-\(\)\%]+$"))
            {
                return name.Substring(dot + 1);
            }
            return string.Empty;
        }
    }
}
