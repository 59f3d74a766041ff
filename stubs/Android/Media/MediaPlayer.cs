// Stand-in for Android.Media.MediaPlayer: "plays" a file by moving its position with the clock up to the file's
// duration (read through MediaMetadataRetriever); prepared and completion listeners are called on the main thread.
using System;
using Android.Content;
using Android.OS;

namespace Android.Media
{
    public partial class MediaPlayer : Java.Lang.Object
    {
        private readonly object sync = new object();
        private readonly Handler completion = new Handler(Looper.MainLooper);
        private Context context;
        private Android.Net.Uri uri;
        private IOnPreparedListener preparedListener;
        private IOnCompletionListener completionListener;
        private bool prepared;
        private bool playing;
        private int duration = -1;
        private int position;
        private long startedAt;

        public void SetDataSource(Context context, Android.Net.Uri uri)
        {
            this.context = context;
            this.uri = uri;
        }

        public void SetDataSource(string path) => SetDataSource(null, Android.Net.Uri.Parse("file://" + path));

        public void SetOnPreparedListener(IOnPreparedListener listener) => preparedListener = listener;

        public void SetOnCompletionListener(IOnCompletionListener listener) => completionListener = listener;

        /// <summary>Reads the duration now; the prepared listener follows on the main thread. A file that can't be
        /// opened throws, as on Android.</summary>
        public void Prepare()
        {
            if (uri == null)
            {
                throw new InvalidOperationException("No data source");
            }
            MediaMetadataRetriever.Open(context, uri).Dispose();
            // A file whose duration MetadataExtractor can't read gets 0 here, so it completes as
            // soon as it starts instead of playing as on Android.
            duration = (int)Math.Max(0, MediaMetadataRetriever.DurationMillis(context, uri));
            prepared = true;
            new Handler(Looper.MainLooper).Post(() => preparedListener?.OnPrepared(this));
        }

        public int Duration => prepared ? duration : -1;

        public int CurrentPosition
        {
            get
            {
                lock (sync)
                {
                    return playing ? (int)Math.Min(duration, position + System.Environment.TickCount64 - startedAt) : position;
                }
            }
        }

        public bool IsPlaying
        {
            get
            {
                lock (sync)
                {
                    return playing && position + System.Environment.TickCount64 - startedAt < duration;
                }
            }
        }

        /// <summary>Starts or resumes; after the end it starts again from the beginning.</summary>
        public void Start()
        {
            if (!prepared)
            {
                throw new InvalidOperationException("start called before prepare");
            }
            lock (sync)
            {
                position = CurrentPosition;
                if (position >= duration)
                {
                    position = 0;
                }
                playing = true;
                startedAt = System.Environment.TickCount64;
                ScheduleCompletion();
            }
        }

        public void Pause()
        {
            lock (sync)
            {
                position = CurrentPosition;
                playing = false;
                completion.RemoveCallbacksAndMessages(null);
            }
        }

        public void SeekTo(int msec)
        {
            lock (sync)
            {
                position = Math.Max(0, Math.Min(msec, Math.Max(0, duration)));
                startedAt = System.Environment.TickCount64;
                if (playing)
                {
                    ScheduleCompletion();
                }
            }
        }

        public void Stop()
        {
            Pause();
            prepared = false;
        }

        public void Reset()
        {
            Stop();
            uri = null;
            position = 0;
        }

        /// <summary>
        /// This is the same as Reset here, so the player can take a new data source, while on
        /// Android a released player can't be used again.
        /// </summary>
        public void Release() => Reset();

        private void ScheduleCompletion()
        {
            completion.RemoveCallbacksAndMessages(null);
            completion.PostDelayed(() =>
            {
                lock (sync)
                {
                    if (!playing || CurrentPosition < duration)
                    {
                        return;
                    }
                    playing = false;
                    position = duration;
                }
                completionListener?.OnCompletion(this);
            }, Math.Max(0, duration - position));
        }

        public interface IOnPreparedListener
        {
            void OnPrepared(MediaPlayer mp);
        }

        public interface IOnCompletionListener
        {
            void OnCompletion(MediaPlayer mp);
        }
    }
}
