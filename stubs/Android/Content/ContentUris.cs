// Stand-in for Android.Content.ContentUris: appends a row id to a content URI.
namespace Android.Content
{
    public static partial class ContentUris
    {
        public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id)
        {
            string text = contentUri.ToString();
            return Android.Net.Uri.Parse(text + (text.EndsWith("/") ? "" : "/") + id);
        }
    }
}
