// Stand-in for Android.Widget.VideoView: a view around the MediaPlayer stand-in. Its player opens on the first
// Start (when the real one gets its surface), tells the prepared listener on the main thread, then plays.
using Android.Content;
using Android.Media;
using Android.Views;

namespace Android.Widget
{
    public partial class VideoView : View
    {
        private Android.Net.Uri uri;
        private MediaPlayer player;
        private MediaPlayer.IOnPreparedListener preparedListener;
        private MediaPlayer.IOnCompletionListener completionListener;
        private int seekWhenPrepared;

        public VideoView(Context context) : base(context)
        {
        }

        public void SetVideoURI(Android.Net.Uri uri)
        {
            StopPlayback();
            this.uri = uri;
            seekWhenPrepared = 0;
        }

        public void SetOnPreparedListener(MediaPlayer.IOnPreparedListener listener) => preparedListener = listener;

        public void SetOnCompletionListener(MediaPlayer.IOnCompletionListener listener) => completionListener = listener;

        public void Start()
        {
            if (player == null && uri != null)
            {
                try
                {
                    player = new MediaPlayer();
                    player.SetDataSource(Context, uri);
                    player.SetOnPreparedListener(preparedListener);
                    player.SetOnCompletionListener(completionListener);
                    player.Prepare();
                    player.SeekTo(seekWhenPrepared);
                }
                catch (System.Exception)
                {
                    // The real view shows "Can't play this video"; here it just stays still.
                    player = null;
                    return;
                }
            }
            player?.Start();
        }

        public void Pause() => player?.Pause();

        public void StopPlayback()
        {
            player?.Release();
            player = null;
        }

        public void SeekTo(int msec)
        {
            if (player == null)
            {
                seekWhenPrepared = msec;
                return;
            }
            player.SeekTo(msec);
        }

        public bool IsPlaying => player != null && player.IsPlaying;

        public int Duration => player == null ? -1 : player.Duration;

        public int CurrentPosition => player == null ? 0 : player.CurrentPosition;

        /// <summary>
        /// Both seek checks always answer true in this stub, unlike Android's VideoView, which
        /// reads them from the media's metadata once prepared, so media that cannot seek still
        /// reports true here.
        /// </summary>
        public bool CanSeekBackward() => true;

        public bool CanSeekForward() => true;
    }
}
