/*
 * Turns a content or file URI into a URI for an existing local file. GetUri tries three steps in
 * order: the URI's own path as a file, a lookup by document provider (external storage, downloads,
 * media, or plain content and file schemes), and a media query for the data column. The first
 * non-empty path found is then checked for existence. Each failed step yields null instead of
 * throwing, and Path exposes the path of the result.
 */
using Android.Net;
using Android.Provider;
using Android.Content;
using Android.Database;
using Java.IO;
using Android.OS;

namespace Ghost.Droid.Util {

   public class RealPath {

      private readonly Uri uri;

      public RealPath(Uri uri) {
         this.uri = uri;
      }

      /// <summary>
      /// The string is parsed as a URI, so a plain filesystem path has no scheme and resolves
      /// through GetUri's first step when the file exists.
      /// </summary>
      public RealPath(string path) {
         this.uri = Uri.Parse(path);
      }

      /// <summary>
      /// Asks the content resolver for the images data column of the URI and returns the first
      /// row's value, or null when there is no row.
      /// </summary>
      private string GetbyQuery() {
         string path = null;
         ICursor cursor = null;
         try {
            string[] projection = { MediaStore.Images.Media.InterfaceConsts.Data };
            cursor = App.GetInstance().ContentResolver.Query(uri, projection, null, null, null);
            if (cursor.MoveToFirst()) {
               int columnIndex = cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Data);
               path = cursor.GetString(columnIndex);
            }
            cursor.Close();
            return path;
         } catch (System.Exception) {
            // A result without the data column throws above; its cursor is closed here.
            cursor?.Close();
            return null;
         }
      }

      /// <summary>
      /// Only document URIs are handled here. Any other URI returns null, so GetUri falls back to
      /// GetbyQuery.
      /// </summary>
      private string GetByDocumentsContract() {
         Context context = App.GetInstance().BaseContext;
         if (!DocumentsContract.IsDocumentUri(context, uri)) {
            return null;
         }
         if (IsExternalStorageDocument()) {
            // A document id such as "primary:DCIM/a.jpg" maps to the external storage directory
            // plus "/DCIM/a.jpg"; ids for any other volume fall through to the final null.
            string[] split = DocumentsContract.GetDocumentId(uri).Split(':');
            string type = split[0];
            if ("primary".Equals(type.ToLower())) {
               return Environment.ExternalStorageDirectory + "/" + split[1];
            }
         } else if (IsDownloadsDocument()) {
            string id = DocumentsContract.GetDocumentId(uri);
            // Only a numeric downloads document id maps to a public download; any other id (such
            // as "raw:..." or "msf:...") gives null, so GetUri falls back to a query.
            if (!long.TryParse(id, out long number)) {
               return null;
            }
            Uri contentUri = ContentUris.WithAppendedId(Uri.Parse("content://downloads/public_downloads"), number);
            return GetDataColumn(context, contentUri, null, null);
         } else if (IsMediaDocument()) {
            // A document id such as "image:42" selects the external images table and looks up the
            // row whose _id is 42; any type other than image, video or audio gives null.
            string[] split = DocumentsContract.GetDocumentId(uri).Split(':');
            string type = split[0];
            Uri contentUri = null;
            if ("image".Equals(type)) {
               contentUri = MediaStore.Images.Media.ExternalContentUri;
            } else if ("video".Equals(type)) {
               contentUri = MediaStore.Video.Media.ExternalContentUri;
            } else if ("audio".Equals(type)) {
               contentUri = MediaStore.Audio.Media.ExternalContentUri;
            } else {
               return null;
            }
            string selection = "_id=?";
            string[] selectionArgs = new string[] { split[1] };
            return GetDataColumn(context, contentUri, selection, selectionArgs);
         } else if ("content".Equals(uri.Scheme.ToLower())){
            // For this authority, the last path segment itself is returned as the path.
            if (IsGooglePhotosUri())
               return uri.LastPathSegment;
            return GetDataColumn(context, uri, null, null);
         } else if ("file".Equals(uri.Scheme.ToLower())) {
            return uri.Path;
         }
         return null;
      }

      private Uri PathToUri(string path){
         File file = new File(path);
         if (file.Exists()) {
            return Uri.FromFile(file);
         } else {
            return null;
         }
      }

      public string Path {
         get {
            // Null when no existing local file can be resolved, as GetUri gives.
            return GetUri()?.Path;
         }
      }

      public Uri GetUri() {
         Uri reallyUri = PathToUri(uri.Path);
         if (reallyUri != null) {
            return reallyUri;
         }
         string path = GetByDocumentsContract();
         // An empty path is treated the same as a missing one.
         if (path == null || (path != null && path == string.Empty)) {
            path = GetbyQuery();
         }
         if (path == null || (path != null && path == string.Empty)) {
            return null;
         }
         // Gives null when the resolved path names no existing file.
         return PathToUri(path);
      }

      /// <summary>
      /// Reads the _data column of the first matching row. No row, a null cursor or any exception
      /// gives null, and the finally block closes the cursor in every case.
      /// </summary>
      public static string GetDataColumn(Context context, Uri uri, string selection, string[] selectionArgs) {
         ICursor cursor = null;
         string column = "_data";
         string[] projection = { column };
         try {
            cursor = context.ContentResolver.Query(uri, projection, selection, selectionArgs, null);
            if (cursor != null && cursor.MoveToFirst()) {
               int index = cursor.GetColumnIndexOrThrow(column);
               return cursor.GetString(index);
            }
         } catch (System.Exception){
            return null;
         } finally {
            if (cursor != null)
               cursor.Close();
         }
         return null;
      }

      /// <summary>
      /// These authority checks match exactly and are case-sensitive, and a null authority matches
      /// none of them.
      /// </summary>
      public bool IsExternalStorageDocument() {
         return "com.android.externalstorage.documents".Equals(uri.Authority);
      }

      public bool IsDownloadsDocument() {
         return "com.android.providers.downloads.documents".Equals(uri.Authority);
      }

      public bool IsMediaDocument() {
         return "com.android.providers.media.documents".Equals(uri.Authority);
      }

      public bool IsGooglePhotosUri() {
         return "com.google.android.apps.photos.content".Equals(uri.Authority);
      }
   }
}
