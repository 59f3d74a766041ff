/*
 * Reads a video's width and height from its metadata through MediaMetadataRetriever. The values
 * are swapped for a 90 or 270 degree rotation tag, so the result matches the displayed
 * orientation. Missing width or height metadata, or any exception, gives an empty Resolution.
 */
using Android.Media;
using Android.Net;
using Ghost.Shared.Core;

namespace Ghost.Droid.Core
{
    public class VideoResolution
    {
        private readonly Uri uri;

        public VideoResolution (Uri uri)
        {
            this.uri = uri;
        }

        public Resolution Get ()
        {
            MediaMetadataRetriever retriever = null;
            try
            {
                retriever = new MediaMetadataRetriever ();
                retriever.SetDataSource (App.GetInstance().BaseContext, uri);
                var videoWidth = retriever.ExtractMetadata (MetadataKey.VideoWidth);
                if (videoWidth is null)
                    return Resolution.CreateEmpty ();
                var videoHeight = retriever.ExtractMetadata (MetadataKey.VideoHeight);
                if (videoHeight is null)
                    return Resolution.CreateEmpty ();

                var width = int.Parse (videoWidth);
                var height = int.Parse (videoHeight);
                var rotation = retriever.ExtractMetadata (MetadataKey.VideoRotation);
                
                // A 1920x1080 recording tagged with rotation 90 reports 1080x1920; a 180 tag or no
                // tag keeps the stored order.
                if (rotation == "90" || rotation == "270")
                    return new Resolution(height, width);
                else
                    return new Resolution(width, height);
            }
            catch (System.Exception)
            {
                return Resolution.CreateEmpty ();
            }
            finally
            {
                // The native retriever is released on every way out, success or failure.
                retriever?.Release ();
            }
        }
    }
}
