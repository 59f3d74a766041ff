/*
 * Classifies a URI as video, image, audio or plain file by its MIME type. For the content scheme
 * the type comes from the content resolver. For other schemes, or no scheme, it comes from the
 * file extension found in the URI string.
 */
using Android.Net;
using Android.Webkit;
using Ghost.Shared.Core;

namespace Ghost.Droid.Core
{
    public class FileFormat
    {
        private readonly Uri uri;

        public FileFormat (Uri uri)
        {
            this.uri = uri;
        }

        private string GetMimeType ()
        {
            if (uri.Scheme == null)
            {
                var ext = MimeTypeMap.GetFileExtensionFromUrl (uri.ToString ());
                return MimeTypeMap.Singleton.GetMimeTypeFromExtension (ext.ToLower ());
            }
            // For content URIs the provider behind the URI is asked for the type, instead of
            // reading it from the extension.
            if (uri.Scheme.Equals ("content"))
                return App.GetInstance().ContentResolver.GetType(uri);

            var extension = MimeTypeMap.GetFileExtensionFromUrl (uri.ToString ());
            return MimeTypeMap.Singleton.GetMimeTypeFromExtension (extension.ToLower ());
        }

        public Row.FormatEnum Get ()
        {
            var mime = GetMimeType ();
            if (mime is null)
                return Row.FormatEnum.File;

            // Matching is a case-insensitive substring test, checked in the order video, image,
            // audio. So "image/jpeg" yields Image, while a null type or one such as
            // "application/pdf" falls back to File.
            if (mime.ToLower ().Contains ("video"))
                return Row.FormatEnum.Video;
            if (mime.ToLower ().Contains ("image"))
                return Row.FormatEnum.Image;
            if (mime.ToLower ().Contains ("audio"))
                return Row.FormatEnum.Audio;

            return Row.FormatEnum.File;
        }
    }
}
