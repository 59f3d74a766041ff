/*
 * Holds one Android Uri in a single shared instance, created on the first GetInstance call. A Uri
 * stored with Set can be read back later with Get, and Clear puts it back to null.
 */
using Android.Graphics;
using Android.Net;
using Android.Provider;

namespace Ghost.Droid.Private
{
    public class CaptureUri
    {
        private static CaptureUri instance;
        private Uri uri;

        private CaptureUri()
        {
        }
        public static CaptureUri GetInstance()
        {
            if (instance == null)
            {
                instance = new CaptureUri();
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
