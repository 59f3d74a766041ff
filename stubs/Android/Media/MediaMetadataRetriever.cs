// Stand-in for Android.Media.MediaMetadataRetriever and MetadataKey: width, height, rotation and duration of
// MP4/QuickTime files, and the duration of WAV and MP3 sound, read through MetadataExtractor.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.Content;
using MetadataExtractor;
using Directory = MetadataExtractor.Directory;
using MetadataExtractor.Formats.Mpeg;
using MetadataExtractor.Formats.QuickTime;
using MetadataExtractor.Formats.Wav;

namespace Android.Media
{
    public enum MetadataKey
    {
        Duration = 9,
        Mimetype = 12,
        HasAudio = 16,
        HasVideo = 17,
        VideoWidth = 18,
        VideoHeight = 19,
        VideoRotation = 24
    }

    public partial class MediaMetadataRetriever : Java.Lang.Object
    {
        private IReadOnlyList<Directory> directories = new Directory[0];

        private long length;

        public void SetDataSource(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                Read(stream);
            }
        }

        public void SetDataSource(Context context, Android.Net.Uri uri)
        {
            using (var stream = Open(context, uri))
            {
                Read(stream);
            }
        }

        /// <summary>A content:// URI is opened through the ContentResolver, anything else as a file path.</summary>
        internal static Stream Open(Context context, Android.Net.Uri uri)
        {
            return uri.Scheme == "content" ? context.ContentResolver.OpenInputStream(uri) : File.OpenRead(uri.Path);
        }

        private void Read(Stream stream)
        {
            if (!stream.CanSeek)
            {
                var copy = new MemoryStream();
                stream.CopyTo(copy);
                copy.Position = 0;
                stream = copy;
            }
            length = stream.Length;
            try
            {
                directories = ImageMetadataReader.ReadMetadata(stream);
            }
            catch (ImageProcessingException e)
            {
                throw new ArgumentException("setDataSource failed", e);
            }
        }

        /// <summary>The value as Android gives it (a decimal string), or null when the file doesn't tell.</summary>
        public string ExtractMetadata(MetadataKey keyCode)
        {
            var video = directories.OfType<QuickTimeTrackHeaderDirectory>().FirstOrDefault(d => Number(d, QuickTimeTrackHeaderDirectory.TagWidth) > 0);
            switch (keyCode)
            {
                case MetadataKey.Duration:
                    long duration = DurationMillis(directories, length);
                    return duration < 0 ? null : duration.ToString(CultureInfo.InvariantCulture);
                case MetadataKey.VideoWidth:
                    return video == null ? null : ((int)Number(video, QuickTimeTrackHeaderDirectory.TagWidth)).ToString(CultureInfo.InvariantCulture);
                case MetadataKey.VideoHeight:
                    return video == null ? null : ((int)Number(video, QuickTimeTrackHeaderDirectory.TagHeight)).ToString(CultureInfo.InvariantCulture);
                case MetadataKey.VideoRotation:
                    if (video == null)
                    {
                        return null;
                    }
                    int rotation = (int)Math.Round(Number(video, QuickTimeTrackHeaderDirectory.TagRotation));
                    return ((rotation % 360 + 360) % 360).ToString(CultureInfo.InvariantCulture);
                case MetadataKey.HasVideo:
                    return video == null ? null : "yes";
                case MetadataKey.Mimetype:
                    return directories.OfType<MetadataExtractor.Formats.FileType.FileTypeDirectory>().FirstOrDefault()?.GetString(MetadataExtractor.Formats.FileType.FileTypeDirectory.TagDetectedFileMimeType);
                default:
                    // Every other key, HasAudio among them, gives null here, while Android reports
                    // such keys for files that have them.
                    return null;
            }
        }

        /// <summary>
        /// Empty here, while on Android this frees the native retriever.
        /// </summary>
        public void Release()
        {
        }

        private static double Number(Directory directory, int tag)
        {
            object value = directory.GetObject(tag);
            return value == null ? 0 : Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        /// <summary>Milliseconds from the movie header (MP4, M4A, 3GP), the WAV format or the MP3 bitrate; -1 if unknown.</summary>
        internal static long DurationMillis(IReadOnlyList<Directory> directories, long length)
        {
            var movie = directories.OfType<QuickTimeMovieHeaderDirectory>().FirstOrDefault();
            if (movie != null && movie.GetObject(QuickTimeMovieHeaderDirectory.TagDuration) is TimeSpan span)
            {
                return (long)span.TotalMilliseconds;
            }
            var wav = directories.OfType<WavFormatDirectory>().FirstOrDefault();
            if (wav != null && wav.TryGetInt64(WavFormatDirectory.TagBytesPerSec, out long bytesPerSec) && bytesPerSec > 0)
            {
                var fact = directories.OfType<WavFactDirectory>().FirstOrDefault();
                if (fact != null && fact.TryGetInt64(WavFactDirectory.TagSampleLength, out long samples) && wav.TryGetInt64(WavFormatDirectory.TagSamplesPerSec, out long rate) && rate > 0)
                {
                    return samples * 1000 / rate;
                }
                // Without a fact chunk, the duration is estimated from the file length less a
                // 44-byte header, while Android reads the stream itself. For example, 1,764,044
                // bytes at 176,400 bytes/s gives 10,000 ms.
                return Math.Max(0, length - 44) * 1000 / bytesPerSec;
            }
            var mp3 = directories.OfType<Mp3Directory>().FirstOrDefault();
            if (mp3 != null && mp3.TryGetInt32(Mp3Directory.TagBitrate, out int kbps) && kbps > 0)
            {
                // This assumes a constant bitrate over the whole file, tags included, so a
                // variable-bitrate MP3 can come out differently than on Android. For example,
                // 1,280,000 bytes at 128 kbps gives 80,000 ms.
                return length * 8 / kbps;
            }
            return -1;
        }

        /// <summary>The duration of a media file in milliseconds, -1 when MetadataExtractor can't tell.</summary>
        internal static long DurationMillis(Context context, Android.Net.Uri uri)
        {
            try
            {
                var retriever = new MediaMetadataRetriever();
                retriever.SetDataSource(context, uri);
                return DurationMillis(retriever.directories, retriever.length);
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
