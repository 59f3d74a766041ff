/*
 * Transcodes a local video to a smaller MP4 with a transcoder preset chosen from the source's
 * aspect ratio, and reports progress through a callback. Compress picks the preset from the
 * FileMeta resolution, recreates the destination file and runs the conversion to completion. It
 * returns true only when non-empty output was written. An unsupported ratio, a missing source, a
 * failed file creation, empty output or any exception all return false, and exceptions are logged.
 */
using System;
using Android.Net;
using Ghost.Shared.Core;
using Ghost.Shared.Util;
using Java.IO;
using File = Java.IO.File;
using Xamarin.MP4Transcoder;
using Uri = Android.Net.Uri;

namespace Ghost.Droid.Core
{
    public class VideoCompressor
    {
        private readonly Action<float> progressEvent;
        private readonly Uri srcUri;
        private readonly Uri dstUri;
        private readonly FileMeta meta;

        public VideoCompressor (string srcPath, FileMeta meta, string dstPath, Action<float> progressEvent)
        {
            // Both paths are wrapped as file URIs and read back later through Uri.Path when the
            // files are opened.
            this.srcUri = Uri.Parse ($"file://{srcPath}");
            this.dstUri = Uri.Parse ($"file://{dstPath}");
            this.meta = meta;
            this.progressEvent = progressEvent;
        }

        private Format GetFormat()
        {
            if (!meta.Resolution.IsValid ())
                return Format.Unknwon;

            // Ratios are compared by cross-multiplying in integers. 1080x1920 gives 1080*960 =
            // 1920*540 = 1,036,800 and maps to the 960x540 preset. 1920x1080 gives 1920*9 =
            // 1080*16 = 17,280 and maps to the 720 preset.
            var w = meta.Resolution.Width;
            var h = meta.Resolution.Height;
            // 540x960
            if (w * 960 == h * 540)
                return Format.Format960x540;
            // 720p / 1080p has 16/9
            if (w * 9 == h * 16)
                return Format.Format720;

            return Format.Unknwon;
        }

        public bool Compress()
        {
            try
            {
                var format = GetFormat ();
                if (format == Format.Unknwon)
                    return false;

                var src = new File (this.srcUri.Path);
                if (!src.Exists ())
                    return false;
                var output = new File (this.dstUri.Path);
                // Any existing output is deleted first so CreateNewFile can create it fresh; if
                // creation fails, Compress returns false.
                if (output.Exists ())
                    output.Delete ();
                if (!output.CreateNewFile ())
                    return false;

                switch (format)
                {
                    case Format.Format720:
                        // Wait blocks until the asynchronous conversion finishes, so Compress
                        // returns only after the output is complete. Each progress tick is logged
                        // with the current output size and forwarded to the callback.
                        Transcoder.For720pFormat (16).ConvertAsync (src, output, (progress) =>
                        {
                            Logger.Info ("VideoCompressor", $"Progress : {progress}, {output.Length()}");
                            progressEvent?.Invoke ((float) (progress));
                        }).Wait ();
                        break;
                    case Format.Format960x540:
                        Transcoder.For960x540Format ().ConvertAsync (src, output, (progress) =>
                        {
                            Logger.Info ("VideoCompressor", $"Progress : {progress}, {output.Length()}");
                            progressEvent?.Invoke ((float) (progress));
                        }).Wait ();
                        break;
                }

                // Zero-length output counts as failure. Otherwise a final progress of 1.0 is
                // reported before returning true.
                if (output.Length () == 0)
                    return false;
                progressEvent?.Invoke (1.0f);
                return true;
            }
            catch (System.Exception e)
            {
                Logger.Error ("VideoCompressor", e.ToString ());
                return false;
            }
        }

        enum Format
        {
            Format720,
            Format960x540,
            Unknwon
        }
    }
}
