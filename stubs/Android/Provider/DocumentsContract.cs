// Stand-in for Android.Provider.DocumentsContract: recognises document URIs of a documents
// provider (content://AUTHORITY.documents/document/ID or .../tree/ID/document/ID).
using System.Collections.Generic;
using Android.Content;

namespace Android.Provider
{
    public partial class DocumentsContract : Java.Lang.Object
    {
        public static bool IsDocumentUri(Context context, Android.Net.Uri uri)
        {
            // This stub accepts any authority ending in ".documents", whereas Android asks the
            // package manager whether the authority belongs to a documents provider.
            if (uri == null || uri.Scheme != "content" || uri.Authority == null || !uri.Authority.EndsWith(".documents"))
            {
                return false;
            }
            IList<string> segments = uri.PathSegments;
            return (segments.Count == 2 && segments[0] == "document") || (segments.Count == 4 && segments[0] == "tree" && segments[2] == "document");
        }

        public static string GetDocumentId(Android.Net.Uri documentUri)
        {
            IList<string> segments = documentUri.PathSegments;
            if (segments.Count >= 2 && segments[0] == "document")
            {
                return segments[1];
            }
            if (segments.Count >= 4 && segments[0] == "tree" && segments[2] == "document")
            {
                return segments[3];
            }
            throw new System.ArgumentException("Invalid URI: " + documentUri);
        }
    }
}
