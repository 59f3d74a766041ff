/*
 * Builds a FileMeta (URI string, display name, size, format, resolution) for an Android URI.
 * ConvertFromUri tries three sources in order: a content-resolver query for display name and size,
 * then a local file at the URI's path, and finally a record with an empty name and size -1. Each
 * source classifies the URI with FileFormat, unless a format is passed in. For videos and images
 * it also measures width and height through VideoResolution or ImageResolution. One shared
 * instance is handed out by GetInstance.
 */
using System;
using System.Text;
using Android.Database;
using Android.Net;
using Android.Provider;
using Ghost.Shared.Core;
using Ghost.Shared.Util;
using Java.IO;
using File = Java.IO.File;
using Uri = Android.Net.Uri;

namespace Ghost.Droid.Core
{
    public class FileMetaCreator
    {
        static FileMetaCreator instance;

        private FileMetaCreator ()
        {
        }

        /// <summary>
        /// The instance is created on the first call and returned unchanged afterwards. It holds no
        /// per-call state.
        /// </summary>
        public static FileMetaCreator GetInstance ()
        {
            if (instance is null)
                instance = new FileMetaCreator ();
            return instance;
        }

        private FileMeta GetByQuery (Uri uri, FileFormat format = null)
        {
            // A null cursor or an empty result makes this source return null, so ConvertFromUri
            // moves on to the file lookup. The cursor is closed on both non-null paths.
            var cursor = App.GetInstance().ContentResolver.Query (uri, null, null, null, null);
            if (cursor is null)
                return null;
            if (!cursor.MoveToFirst ())
            {
                cursor.Close ();
                return null;
            }

            var displayName = string.Empty;
            // A missing column has index -1, which IsNull does not take; the name then stays empty.
            var displayNameId = cursor.GetColumnIndex (OpenableColumns.DisplayName);
            if (displayNameId >= 0 && !cursor.IsNull (displayNameId))
                displayName = cursor.GetString (displayNameId);
            
            // -1 marks an unknown size and is kept when the provider gives no size column or value.
            var fileSize = -1L;
            var fileSizeId = cursor.GetColumnIndex (OpenableColumns.Size);
            if (fileSizeId >= 0 && !cursor.IsNull (fileSizeId))
                fileSize = long.Parse(cursor.GetString (fileSizeId));

            cursor.Close ();

            if (format is null)
                format = new FileFormat (uri);
            var resolution = FindResolution (format, uri);

            return new FileMeta (uri.ToString (), displayName, fileSize, format.Get (), resolution);
        }

        /// <summary>
        /// Only the Video and Image formats are measured; every other format keeps the empty
        /// resolution.
        /// </summary>
        private Resolution FindResolution (FileFormat format, Uri uri)
        {
            var resolution = Resolution.CreateEmpty ();
            if (format.Get () == Row.FormatEnum.Video)
                resolution = new VideoResolution (uri).Get ();
            else if (format.Get () == Row.FormatEnum.Image)
                resolution = new ImageResolution (uri).Get ();
            return resolution;
        }

        private FileMeta GetByFile (Uri uri, FileFormat format = null)
        { 
            // The URI's path is treated as a local file path. A missing file returns null so the
            // caller can fall back.
            var file = new File (uri.Path);
            if (file.Exists ())
            {
                if (format is null)
                    format = new FileFormat (uri);
                var resolution = FindResolution (format, uri);
                
                return new FileMeta (uri.ToString (), file.Name, file.Length (), format.Get (), resolution);
            }
            return null;
        }

        public FileMeta ConvertFromUri (Uri uri, FileFormat format = null)
        {
            var first = GetByQuery (uri, format);
            if (first != null)
                return first;

            var second = GetByFile (uri, format);
            if (second != null)
                return second;

            // When neither source answers, format and resolution are still computed, so the result
            // carries them alongside an empty name and a size of -1.
            if (format is null)
                format = new FileFormat (uri);
            var resolution = FindResolution (format, uri);

            return new FileMeta(uri.ToString(), string.Empty, -1L, format.Get(), resolution);
        }
    }
}
