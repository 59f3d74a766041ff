/*
 * Keeps one Android Uri in a lazily created shared instance, separate from CaptureUri's. A Uri
 * stored with Set before one step can be read with Get in a later step. Get returns null until Set
 * is called and again after Clear.
 */
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Ghost.Shared.Core;
using Ghost.Shared.Util;

namespace Ghost.Droid.Private
{
    public class RecordVideoUri
    {
        private static RecordVideoUri instance;
        private Uri uri;

        private RecordVideoUri()
        {
        }
        /// <summary>
        /// The instance is created on the first call and the same one is returned afterwards, so
        /// every caller sees the same stored Uri.
        /// </summary>
        public static RecordVideoUri GetInstance()
        {
            if (instance == null)
            {
                instance = new RecordVideoUri();
            }
            return instance;
        }
        public Uri Get()
        {
            return uri;
        }
        public void Set(Uri uri)
        {
            this.uri = uri;
        }
        public void Clear()
        {
            uri = null;
        }
    }
}
