/*
 * Runs media scenarios between two devices joined by Device.Connected and checks both the screen
 * text and what reached the receiver on disk: decrypted file bytes, stored metadata rows and how
 * many files the shared storage folder still holds. MediaTests drives whole app processes by
 * typing commands and waiting for regular expressions on the returned screen text. MediaRuleTests
 * instead calls the compressor, format, path, encryption and cache code directly, in process.
 * Every test builds its inputs in a Media folder that is deleted on disposal, and every device
 * sits in a using block, so its process is told to quit or is killed.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Widget;
using Com.Bumptech.Glide;
using Ghost.Droid.Core;
using Ghost.Shared.Core;
using Ghost.Shared.Util;
using SkiaSharp;
using File = System.IO.File;
using Xunit;

namespace Ghost.Tests
{
    /// <summary>Pictures, videos, voice notes and files between two connected devices.</summary>
    public class MediaTests
    {
        /// <summary>An inbound file row that is downloaded and decrypted (its icon), by name.</summary>
        private static string Done(string name, string icon = "@ic_doc") => icon + "\\s+LinearLayout\\s+TextView \"" + Regex.Escape(name) + "\"";

        /// <summary>
        /// Reads N from the first "SeekBar N/" on a screen; if there is no SeekBar, the group value
        /// is empty and int.Parse throws, which fails the test.
        /// </summary>
        private static int SeekBarProgress(string screen) => int.Parse(Regex.Match(screen, @"SeekBar (\d+)/").Groups[1].Value);

        /// <summary>
        /// Six uploads must complete on the sender: photo, plain.png and notes.txt from the picker,
        /// photo again from the camera, the clip, and limit.bin; extra.txt and the two over-size
        /// files never become rows.
        /// </summary>
        [Fact]
        public void PicturesFilesPhotoAndVideoAreSentShrunkUprightAndTheirMetadataReachesTheFriend()
        {
            using var media = new Media();
            // Stored 400x300 with EXIF orientation 6, so upright it is 300x400 with red in the
            // top-right quarter; the metadata and picture checks below expect exactly that.
            var photo = media.Picture("photo.jpg", 400, 300, 6);
            var notes = media.File("notes.txt", 12);
            var clip = media.Data("clip.mp4");
            var (a, idA, b, idB) = Device.Connected();
            using (a)
            using (b)
            {
                b.OpenChat();
                b.Tap("@picker");
                // Four files are picked at once; only the first three are accepted, and the fourth
                // is dropped with a toast.
                b.Do("pick " + photo + " " + media.Picture("plain.png", 320, 240) + " " + notes + " " + media.File("extra.txt", 5));
                Assert.Contains("toast \"Sorry can't send more than 3 files at once\"", b.Last);
                Assert.DoesNotContain("extra.txt", b.Last);
                b.Tap("@take");
                b.Do("pick " + photo);
                b.Tap("@video");
                b.Do("pick " + clip);
                b.Tap("@file");
                // 10 << 20 is 10,485,760 bytes, exactly the file limit, so limit.bin is accepted;
                // one byte more is refused, and 100 MiB plus one is refused with the video
                // message. Sparse files keep this cheap on disk.
                b.Do("pick " + media.Empty("limit.bin", 10 << 20) + " " + media.Empty("over.bin", (10 << 20) + 1) + " " + media.Empty("over.mp4", (100L << 20) + 1));
                Assert.Contains("toast \"Sorry can't send files over 10MB\"", b.Last);
                Assert.Contains("toast \"Sorry can't send video files over 100MB\"", b.Last);
                Assert.Matches("RowItemVideoView[\\s\\S]*\"limit.bin\"", b.Last);
                Assert.DoesNotMatch("over\\.", b.Last);
                // The wait is raised to 60 seconds because six uploads must finish, not the
                // default 20.
                b.WaitFor("(\"Completed\"[\\s\\S]*){6}", 60);

                a.OpenChat();
                // Waits for three picture rows, matching the three JPEGs checked after download.
                a.WaitFor("(@BitmapDrawable[\\s\\S]*){3}");
                a.WaitFor(Done("notes.txt"));
                // limit.bin is far over the one-million-byte automatic download limit, so it stays
                // behind the download icon while its metadata still arrives.
                a.WaitFor(Done("limit.bin", "@tool_download"));
                Assert.Contains("video_play_icon", a.Last);

                var metas = a.Metas();
                Assert.Contains(metas, m => m.Name == "photo.jpg" && m.Format == Row.FormatEnum.Image && (m.Resolution.Width, m.Resolution.Height) == (300, 400));
                // The video is renamed with a VIDEO_ prefix, and its 32x18 resolution comes from
                // clip.mp4 under tests/data.
                Assert.Contains(metas, m => m.Name.StartsWith("VIDEO_") && m.Format == Row.FormatEnum.Video && (m.Resolution.Width, m.Resolution.Height) == (32, 18));
                // The stored size must exceed the 10,485,760 bytes picked, so it is not the plain
                // file length.
                Assert.Contains(metas, m => m.Name == "limit.bin" && m.Format == Row.FormatEnum.File && m.Size > 10 << 20);
                var received = a.Received();
                Assert.Contains(received, r => r.SequenceEqual(File.ReadAllBytes(notes)));
                Assert.Contains(received, r => r.SequenceEqual(File.ReadAllBytes(clip)));
                // Pictures are found by the JPEG start bytes FF D8; plain.png also arrives as
                // JPEG, so three match.
                var pictures = received.Where(r => r[0] == 0xFF && r[1] == 0xD8).Select(r => (bytes: r, bitmap: SKBitmap.Decode(r))).ToList();
                Assert.Equal(3, pictures.Count);
                // 40 is the first quantizer of quality 20, so every picture was re-encoded,
                // including the PNG.
                Assert.All(pictures, p => Assert.Equal(40, Media.FirstQuantizer(p.bytes)));
                // Both photo copies arrive turned upright (300x400, red top-right); plain.png
                // keeps 320x240 with red top-left, since halving 320x240 would leave halves under
                // 512. The strings are sorted before comparing.
                Assert.Equal(new[] { "300x400 TR", "300x400 TR", "320x240 TL" },
                    pictures.Select(p => p.bitmap.Width + "x" + p.bitmap.Height + " " + Media.RedQuarter(p.bitmap)).OrderBy(s => s));
            }
        }

        [Fact]
        public void VoiceNoteRecordedFromTheMicrophoneIsSentAndReceived()
        {
            using var media = new Media();
            // 2000 ms at 8000 samples of 2 bytes gives 32,000 data bytes.
            var sound = media.Sound("voice.wav", 2000);
            var (a, idA, b, idB) = Device.Connected();
            using (a)
            using (b)
            {
                b.OpenChat();
                // Hands the WAV to the device as its microphone input before recording starts.
                b.Do("mic " + sound);
                Assert.Contains("RecordAudioView", b.Tap("@audio"));
                // Waiting for the timer to reach 00:01 ensures the recording holds sound before it
                // is sent.
                b.WaitFor("TextView \"00:01\"");
                b.Tap("@ic_icons8_sent_50");
                Assert.DoesNotContain("RecordAudioView", b.Last);
                b.WaitFor("RowItemAudioView[\\s\\S]*\"Completed\"");

                a.OpenChat();
                a.WaitFor("@ic_play\\s+LinearLayout\\s+TextView \"AUDIO_\\d+_\\d+\\.aac\"");
                // The row shows an .aac name, yet the decrypted bytes must equal the WAV exactly.
                Assert.Contains(a.Received(), r => r.SequenceEqual(File.ReadAllBytes(sound)));
            }
        }

        [Fact]
        public void FileUpToAMillionBytesDownloadsAtOnceALargerOneWaitsUntilTapped()
        {
            using var media = new Media();
            // The limit counts the encrypted size: 999,977 bytes make 999,990 (6-byte header, padding to 16),
            // 999,994 bytes make 1,000,006.
            var small = media.File("small.bin", 999977);
            // 1,000,006 encrypted bytes is just over the one-million-byte limit, so this file
            // waits for a tap.
            var large = media.File("large.bin", 999994);
            var (a, idA, b, idB) = Device.Connected();
            using (a)
            using (b)
            {
                b.OpenChat();
                b.Tap("@file");
                b.Do("pick " + small + " " + large);
                b.WaitFor("(\"Completed\"[\\s\\S]*){2}");

                a.OpenChat();
                a.WaitFor(Done("small.bin"));
                // Half a second after small.bin is done, large.bin still shows the download icon,
                // so it was not fetched automatically.
                Assert.Matches(Done("large.bin", "@tool_download"), a.Do("wait 500"));
                Assert.Contains(a.Received(), r => r.SequenceEqual(File.ReadAllBytes(small)));
                Assert.Single(a.Received());
                // The one file left in storage is the large upload nobody has downloaded yet.
                Assert.Equal(1, a.Stored());

                // Tapping the waiting row starts the download and shows a Resume toast.
                Assert.Contains("toast \"Resume\"", a.TapAbove("\"large.bin\""));
                a.WaitFor(Done("large.bin"));
                Assert.Contains(a.Received(), r => r.SequenceEqual(File.ReadAllBytes(large)));
                // After its download, storage is empty, so a downloaded file no longer stays in
                // the store.
                Assert.Equal(0, a.Stored());
            }
        }

        [Fact]
        public void UploadAndDownloadAreCancelledAndResumedFromTheLongPressMenuAndTextIsCopied()
        {
            using var media = new Media();
            // Both keep.bin (1,100,000 bytes) and drop.bin (1,100,001 bytes) are over the
            // automatic download limit, so on a they wait for the long-press menu.
            var keep = media.File("keep.bin", 1100000);
            var resumed = media.File("resumed.bin", 3000);
            var (a, idA, b, idB) = Device.Connected();
            using (a)
            {
                using (b)
                {
                    b.OpenChat();
                    b.Tap("@file");
                    b.Do("pick " + keep + " " + media.File("drop.bin", 1100001));
                    b.Send("copy me");
                    // Three rows complete: the two files and the text message.
                    b.WaitFor("(\"Completed\"[\\s\\S]*){3}");
                    // The network goes while the upload waits; the app ends before it gets back.
                    b.Tap("@file");
                    // Going offline before the pick leaves resumed.bin's upload Flowing when the
                    // process is closed.
                    b.Do("offline");
                    Assert.Matches("\"Flowing\"[\\s\\S]*\"resumed.bin\"", b.Do("pick " + resumed));
                }
                // Reusing b's Home brings back the same database, so the restarted app shows the
                // cut-off upload as Failed.
                using var b2 = new Device(a.Store, b.Home);
                b2.OpenChat();
                b2.WaitFor("\"Failed\"[\\s\\S]*\"resumed.bin\"");
                b2.Tap("@file");
                // stalled.bin is picked offline so it cannot finish before it is cancelled; going
                // online afterwards proves the cancel stuck, because the row disappears instead of
                // uploading.
                b2.Do("offline");
                b2.Do("pick " + media.File("stalled.bin", 3000));
                b2.HoldAbove("\"stalled.bin\"");
                Assert.Contains("toast \"Cancel\"", b2.TapAbove("\"Cancel\""));
                b2.Do("online");
                b2.WaitGone("stalled.bin");
                b2.HoldAbove("\"resumed.bin\"");
                Assert.Contains("toast \"Resume\"", b2.TapAbove("\"Resume\""));
                // No row may stay Failed or Flowing once resumed.bin has been resumed.
                b2.WaitGone("\"(Failed|Flowing)\"");

                a.OpenChat();
                a.WaitFor(Done("resumed.bin"));
                a.HoldAbove("\"keep.bin\"");
                a.TapAbove("\"Resume\"");
                a.WaitFor(Done("keep.bin"));
                a.HoldAbove("\"drop.bin\"");
                Assert.Contains("toast \"Cancel\"", a.TapAbove("\"Cancel\""));
                a.WaitGone("drop.bin");
                var received = a.Received();
                // Exactly two files arrive: keep.bin, resumed by hand, and resumed.bin; drop.bin
                // was cancelled and stalled.bin was never sent.
                Assert.Equal(2, received.Length);
                Assert.Contains(received, r => r.SequenceEqual(File.ReadAllBytes(keep)));
                Assert.Contains(received, r => r.SequenceEqual(File.ReadAllBytes(resumed)));

                // The text row is held by its own number, since the long-press menu for text
                // offers Copy.
                a.Do("hold " + a.Number("\"copy me\""));
                Assert.Contains("toast \"Copy\"", a.TapAbove("\"Copy\""));
            }
        }

        [Fact]
        public void ReceivedFileOpensInAViewerVoiceNotePlaysAndPicturesAndVideoOpenInTheGallery()
        {
            using var media = new Media();
            var (a, idA, b, idB) = Device.Connected();
            using (a)
            using (b)
            {
                b.OpenChat();
                b.Tap("@file");
                // Three rows come from the file picker: a PDF, an unknown extension and a 2500 ms
                // WAV.
                b.Do("pick " + media.File("doc.pdf", 300) + " " + media.File("data.xyz", 300) + " " + media.Sound("voice.wav", 2500));
                b.Tap("@picker");
                b.Do("pick " + media.Picture("photo.jpg", 400, 300) + " " + media.Data("clip.mp4"));
                // Five rows: the three files, the photo and the clip.
                b.WaitFor("(\"Completed\"[\\s\\S]*){5}");

                a.OpenChat();
                foreach (var row in new[] { Done("doc.pdf"), Done("data.xyz"), Done("voice.wav", "@ic_play"), "@BitmapDrawable", "video_play_icon" })
                    a.WaitFor(row);
                a.TapAbove("\"doc.pdf\"");
                // "opened" reports what the last tap opened; a VIEW with the PDF type, a content
                // URI and the 300-byte size is expected.
                Assert.Matches(@"VIEW application/pdf content://\S+ \(300 bytes", a.Do("opened"));
                // An extension with no known type cannot be opened and yields a toast instead.
                Assert.Contains("toast \"File not supported\"", a.TapAbove("\"data.xyz\""));

                Assert.Contains("-- dialog PlayDialog", a.TapAbove("\"voice.wav\""));
                // The 2500 ms note shows 00:02 in total, with a SeekBar scaled to 1000 between the
                // elapsed and total times.
                a.WaitFor("TextView \"00:01\"\\s+\\[\\d+\\] SeekBar \\d+/1000\\s+TextView \"00:02\"");
                a.Tap("@pause");
                int paused = SeekBarProgress(a.Do("wait 300"));
                // Progress must not change over 500 ms once paused.
                Assert.Equal(paused, SeekBarProgress(a.Do("wait 500")));
                // Typing 100 seeks back, so progress lands from 100 up to just below the paused
                // value; this assumes the note had passed 100 before the pause.
                Assert.InRange(SeekBarProgress(a.Do("type " + a.Number("SeekBar") + " 100")), 100, paused - 1);
                a.Do("back");

                Assert.Contains("VideoPlayerView", a.TapAbove("video_play_icon"));
                // The gallery pager has two pages, photo and video; page is the video's index, so
                // 1 - page is the photo.
                var page = int.Parse(Regex.Match(a.Last, @"ViewPager page (\d) of 2").Groups[1].Value);
                Assert.Contains("TouchImageView @BitmapDrawable", a.Do("type " + a.Number("ViewPager") + " " + (1 - page)));
                a.Do("type " + a.Number("ViewPager") + " " + page);
                // A first tap on the video view shows its controls, so the play button exists to
                // tap.
                a.Tap("VideoPlayerView");
                a.Tap("@play");
                // clip.mp4 shows a total of 00:10.
                a.WaitFor("TextView \"00:01\"\\s+\\[\\d+\\] SeekBar \\d+/1000\\s+TextView \"00:10\"");
                a.Tap("VideoPlayerView");
                a.Tap("@stop");
                paused = SeekBarProgress(a.Do("wait 300"));
                Assert.Contains("@play", a.Last);
                Assert.Equal(paused, SeekBarProgress(a.Do("wait 500")));
                // Back leaves the gallery and returns to the chat activity.
                Assert.Contains("== PrivateActivity", a.Do("back"));
            }
        }
    }

    /// <summary>The rules the media tests rest on: picture shrinking and turning, video formats, file formats, encryption blocks, memory.</summary>
    public class MediaRuleTests
    {
        /// <summary>
        /// Orientations 1 to 4 keep 400x300 and only move the red quarter; 5 to 8 swap the sides to
        /// 300x400. For example, 6 turns the stored top-left red to the top-right.
        /// </summary>
        [Theory]
        [InlineData(1, "400x300 TL")]
        [InlineData(2, "400x300 TR")]
        [InlineData(3, "400x300 BR")]
        [InlineData(4, "400x300 BL")]
        [InlineData(5, "300x400 TL")]
        [InlineData(6, "300x400 TR")]
        [InlineData(7, "300x400 BR")]
        [InlineData(8, "300x400 BL")]
        public void PictureIsTurnedUprightByItsExifOrientationAndSavedAsJpegOfQuality20(int orientation, string upright)
        {
            using var media = new Media();
            var target = Path.Combine(media.Folder, "compressed");
            Assert.True(new ImageCompressor(media.Picture("photo.jpg", 400, 300, orientation), target).Compress());
            var bytes = File.ReadAllBytes(target);
            using var bitmap = SKBitmap.Decode(bytes);
            Assert.Equal(upright, bitmap.Width + "x" + bitmap.Height + " " + Media.RedQuarter(bitmap));
            Assert.Equal(40, Media.FirstQuantizer(bytes));
        }

        /// <summary>
        /// Halving repeats while both halves would still be over 512: 1030 halves once to 515,
        /// because 257 is too small; 4000x3000 goes to 2000x1500, then 1000x750, and stops because
        /// 375 is too small; 4000x600 never halves, because 300 is under 512.
        /// </summary>
        [Theory]
        [InlineData(400, 300, 400, 300)]
        [InlineData(1030, 1030, 515, 515)]
        [InlineData(4000, 3000, 1000, 750)]
        [InlineData(4000, 600, 4000, 600)]
        public void PictureIsShrunkByHalvingWhileBothHalvesStayOver512(int width, int height, int shrunkWidth, int shrunkHeight)
        {
            using var media = new Media();
            var target = Path.Combine(media.Folder, "compressed");
            Assert.True(new ImageCompressor(media.Picture("picture.png", width, height), target).Compress());
            using var bitmap = SKBitmap.Decode(target);
            Assert.Equal((shrunkWidth, shrunkHeight), (bitmap.Width, bitmap.Height));
        }

        /// <summary>
        /// A 16:9 ratio in either orientation is transcoded; 4:3 and an empty resolution are not.
        /// Only a transcode leaves a target equal to the source and reports progress up to 1;
        /// otherwise the last progress stays at 0.
        /// </summary>
        [Theory]
        [InlineData(640, 360, true)]
        [InlineData(1080, 1920, true)]
        [InlineData(640, 480, false)]
        [InlineData(-1, -1, false)]
        public void VideoIsTranscodedOnlyInASixteenByNineRatio(int width, int height, bool transcoded)
        {
            using var media = new Media();
            var source = media.File("clip.mp4", 5000);
            var target = Path.Combine(media.Folder, "compressed");
            var meta = new FileMeta("file://" + source, "clip.mp4", 5000, Row.FormatEnum.Video, width < 0 ? Resolution.CreateEmpty() : new Resolution(width, height));
            float last = 0;
            Assert.Equal(transcoded, new VideoCompressor(source, meta, target, progress => last = progress).Compress());
            Assert.Equal(transcoded, File.Exists(target) && File.ReadAllBytes(target).SequenceEqual(File.ReadAllBytes(source)));
            Assert.Equal(transcoded ? 1f : 0f, last);
        }

        /// <summary>
        /// Neither a file URI whose file does not exist nor a downloads-document content URI gives
        /// a real path or a URI.
        /// </summary>
        [Theory]
        [InlineData("file:///tmp/ghost-missing/photo.jpg")]
        [InlineData("content://com.android.providers.downloads.documents/document/msf%3A1000")]
        public void PickedUriWithNoLocalFileHasNoRealPath(string uri)
        {
            new Ghost.Droid.App(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer).OnCreate();
            var realPath = new Ghost.Droid.Util.RealPath(Android.Net.Uri.Parse(uri));
            Assert.Null(realPath.GetUri());
            Assert.Null(realPath.Path);
        }

        /// <summary>
        /// The extension decides the format, whatever its case; an unknown or missing extension
        /// falls back to File.
        /// </summary>
        [Theory]
        [InlineData("photo.JPG", Row.FormatEnum.Image)]
        [InlineData("drawing.png", Row.FormatEnum.Image)]
        [InlineData("clip.mp4", Row.FormatEnum.Video)]
        [InlineData("voice.aac", Row.FormatEnum.Audio)]
        [InlineData("doc.pdf", Row.FormatEnum.File)]
        [InlineData("data.xyz", Row.FormatEnum.File)]
        [InlineData("README", Row.FormatEnum.File)]
        public void FileFormatFollowsTheMimeTypeOfTheExtension(string name, Row.FormatEnum format)
        {
            Assert.Equal(format, new FileFormat(Android.Net.Uri.Parse("file:///tmp/" + name)).Get());
        }

        [Fact]
        public void FileIsEncryptedInBlocksOfTwoMillionBytesAndOnlyWholeBlocksDecrypt()
        {
            using var media = new Media();
            var key = new byte[32];
            new Random(1).NextBytes(key);
            // 4,100,000 bytes split into blocks of 2,000,000, 2,000,000 and 100,000; the total
            // expected below is 4,100,066.
            var source = media.File("source.bin", 4100000);
            var encrypted = Path.Combine(media.Folder, "encrypted");
            var decrypted = Path.Combine(media.Folder, "decrypted");
            Assert.True(new EncryptFile(key).Encrypt(source, encrypted));
            // 2,000,000 + 2,000,000 + 100,000 bytes, each padded to 16 and headed by 0x0D, its length, 0x0A.
            Assert.Equal(3 * 6 + 2 * 2000016 + 100016, new FileInfo(encrypted).Length);
            Assert.True(new DecryptFile(key).Decrypt(encrypted, decrypted));
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(decrypted));

            var wrongKey = (byte[])key.Clone();
            // Flipping a single key bit must make decryption fail.
            wrongKey[0] ^= 1;
            Assert.False(new DecryptFile(wrongKey).Decrypt(encrypted, decrypted));
            // A failed decryption must leave no output file behind.
            Assert.False(File.Exists(decrypted));
            var bytes = File.ReadAllBytes(encrypted);
            // 6 + 2,000,016 is the first byte of the second block's header, its 0x0D, so zeroing
            // it breaks the framing.
            bytes[6 + 2000016] = 0;
            File.WriteAllBytes(encrypted, bytes);
            Assert.False(new DecryptFile(key).Decrypt(encrypted, decrypted));
            Assert.False(File.Exists(decrypted));
            bytes[6 + 2000016] = 0x0D;
            // The header is restored, and one byte is cut from the last block so it is no longer
            // whole.
            File.WriteAllBytes(encrypted, bytes.Take(bytes.Length - 1).ToArray());
            Assert.False(new DecryptFile(key).Decrypt(encrypted, decrypted));
            Assert.False(File.Exists(decrypted));

            var missing = Path.Combine(media.Folder, "missing");
            // A missing source gives false, with no output file, both ways.
            Assert.False(new EncryptFile(key).Encrypt(missing, encrypted));
            Assert.False(File.Exists(encrypted));
            Assert.False(new DecryptFile(key).Decrypt(missing, decrypted));
            Assert.False(File.Exists(decrypted));
        }

        [Fact]
        public void LowMemoryAndTrimCallbacksEmptyGlidesMemoryCache()
        {
            using var media = new Media();
            var picture = media.Picture("photo.jpg", 64, 48);
            var app = new Ghost.Droid.App(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
            // Each callback gets a fresh load first, so the second check does not start from a
            // cache the first one already emptied.
            foreach (Action callback in new Action[] { app.OnLowMemory, () => app.OnTrimMemory(Android.Content.TrimMemory.UiHidden) })
            {
                Glide.With(app).Load(picture).Into(new ImageView(app));
                Assert.NotEqual(0, Stubs.Device.GlideCachedPictures);
                callback();
                Assert.Equal(0, Stubs.Device.GlideCachedPictures);
            }
        }
    }
}
