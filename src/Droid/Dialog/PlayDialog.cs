/*
 * Plays the media for a Row in a dialog with a title, a play/pause button and a seek bar between
 * elapsed and total times. Playback starts in the constructor: Start asks UriProvider for a Uri
 * and prepares a MediaPlayer. Once the player is prepared, it launches UpdateProgressTask, which
 * polls the player every 100 ms in the background and hands position, duration and state to Update
 * on the UI thread. Dragging the bar pauses the player, seeks while paused and resumes on release.
 * Dismissing the dialog cancels the polling task and releases the player.
 */
using System;

using Android.App;
using Android.Media;
using Android.OS;
using Android.Widget;
using Orientation = Android.Widget.Orientation;
using Android.Graphics;
using Android.Content;
using Android.Net;
using Android.Content.Res;
using Android.Runtime;
using Android.Views;
using Android.Text;
using Android.Util;

using Ghost.Shared.Core;
using Ghost.Shared.Util;
using Ghost.Droid.Util;

namespace Ghost.Droid.Dialog {

    public class PlayDialog : AlertDialog {

        private readonly Row row;
        /// <summary>
        /// Pause, Stop, Duration, CurrentPosition, SeekTo and IsPlaying all treat null as no
        /// playback.
        /// </summary>
        private MediaPlayer player;

        /// <summary>
        /// At most one polling task is kept here; StartProgress cancels the old one before
        /// replacing it.
        /// </summary>
        private UpdateProgressTask progressTaks = null;

        private ImageButton playStopButton;
        private SeekBar seekBar;
        private TextView currentTime;
        private TextView totalTime;

        public PlayDialog(Context context, Row row) : base(context) {
            this.row = row;

            InitView();
            // Playback begins as soon as the dialog is built, before Show is called.
            Start();
        }

        //APIs for initiation are below

        private void InitView() {
            var layout = new LinearLayout(Context) {
                Orientation = Orientation.Vertical
            };
            layout.AddView(CreateTitle());
            layout.AddView(CreatePlayStop());
            layout.AddView(CreateLower());

            layout.SetBackgroundColor(new Color(238, 238, 238));
            SetView(layout);

            // Tapping outside cancels the dialog, which also runs the dismiss listener below.
            SetCanceledOnTouchOutside(true);

            SetOnDismissListener(new DismissListener(() => {
                // Polling is cancelled first, then the player is released and cleared, so a later
                // Start would build a new one.
                StopProgress();
                Stop();
            }));
        }

        //APIs for progresss are below

        private void StopProgress() {
            if (progressTaks != null) {
                progressTaks.Cancel(true);
                progressTaks = null;
            }
        }

        private void StartProgress() {
            if (progressTaks != null) {
                // An older task is cancelled so that only one task polls and publishes at a time.
                progressTaks.Cancel(true);
            }
            progressTaks = new UpdateProgressTask(this);
            progressTaks.Execute();
        }

        public class UpdateProgressTask : AsyncTask {
            private PlayDialog dialog;

            public UpdateProgressTask(PlayDialog dialog) {
                this.dialog = dialog;
            }

            /// <summary>
            /// The loop has no exit condition of its own. It runs until something in it throws,
            /// such as the Sleep being interrupted by Cancel(true), and the empty catch then ends
            /// the task quietly.
            /// </summary>
            protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params) {
                try {
                    while (true) {
                        Java.Lang.Thread.Sleep(100);
                        int current = dialog.CurrentPosition();
                        int total = dialog.Duration();

                        // The three values are published as position, duration and playing state,
                        // and OnProgressUpdate reads them back in that order.
                        PublishProgress(current, total, dialog.IsPlaying());
                    }
                } catch (Exception) { }

                return null;
            }

            /// <summary>
            /// Runs on the UI thread, so it can touch the views through Update.
            /// </summary>
            protected override void OnProgressUpdate(params Java.Lang.Object[] values) {
                base.OnProgressUpdate(values);
                // Anything other than the three published values is ignored.
                if (values.Length == 3) {
                    int current = (int)values[0];
                    int total = (int)values[1];
                    bool isPlaying = (bool)values[2];

                    dialog.Update(current, total, isPlaying);
                }
            }
        }

        void UpdateTotal(int total) {
            if (totalTime == null) {
                return;
            }
            // Milliseconds become mm:ss. For example, 125,000 gives 2 minutes and 125 % 60 = 5
            // seconds, shown as 02:05. The -1 returned with no player truncates to 0 in both parts
            // and shows 00:00.
            int min = total / (1000 * 60);
            int sec = (total / 1000) % 60;
            totalTime.Text = $"{min:00}:{sec:00}";
        }

        void UpdateCurrent(int current) {
            if (currentTime == null) {
                return;
            }
            int min = current / (1000 * 60);
            int sec = (current / 1000) % 60;
            currentTime.Text = $"{min:00}:{sec:00}";
        }

        void UpdateProgress(int current, int total) {
            if (seekBar == null) {
                return;
            }
            int progress = 0;
            // A total of zero or less, including -1 when there is no player, leaves the bar at 0.
            if (total > 0) {
                // The position is scaled to the bar's range: with Max 1000, current 30,000 and
                // total 120,000 give 250. The long cast keeps 1000 × current from overflowing int
                // once current passes about 2,147,483 ms.
                progress = (int)((long)seekBar.Max * current / total);
            }
            // The animated overload exists only from Android N, so older versions set Progress
            // directly.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N) {
                seekBar.SetProgress(progress, true);
            } else {
                seekBar.Progress = progress;
            }
        }

        void UpdateState(bool isPlaying) {
            if (playStopButton == null) {
                return;
            }
            // The button shows pause while playing and play otherwise, so its image names the
            // action a tap will take.
            if (isPlaying) {
                playStopButton.SetImageResource(Resource.Drawable.pause);
            } else {
                playStopButton.SetImageResource(Resource.Drawable.play);
            }
        }

        /// <summary>
        /// Called from the polling task on each tick; each part returns early if its view has not
        /// been built.
        /// </summary>
        public void Update(int current, int total, bool isPlaying) {
            UpdateProgress(current, total);
            UpdateTotal(total);
            UpdateCurrent(current);
            UpdateState(isPlaying);
        }

        //APIs for Control are below

        private Android.Widget.ImageButton CreatePlayStop() {
            playStopButton = new ImageButton(Context);
            // Starts as pause because playback begins in the constructor; once polling runs, it
            // keeps the image in step with the player.
            playStopButton.SetImageResource(Resource.Drawable.pause);
            playStopButton.SetBackgroundColor(Color.Transparent);
            playStopButton.Click += (object sender, EventArgs e) => {
                // A tap pauses while playing. Otherwise Start resumes the existing player or, if
                // there is none, builds a new one from the row.
                if (IsPlaying()) {
                    Pause();
                } else {
                    Start();
                }
            };

            return playStopButton;
        }

        bool IsPlaying() {
            if (player == null) {
                return false;
            }

            return player.IsPlaying;
        }

        void Pause() {
            if (player != null) {
                player.Pause();
            }
        }

        void Stop() {
            if (player != null) {
                // Release frees the player, and clearing the field makes the next Start build a
                // fresh one instead of calling into a released player.
                player.Release();
                player = null;
            }
        }

        void Start() {
            if (player != null) {
                player.Start();
            } else {
                try {
                    // A null Uri ends Start with no player and no message; the dialog stays open
                    // with nothing to play.
                    Android.Net.Uri uri = new UriProvider(row).Provide();
                    if (uri == null) {
                        return;
                    }

                    player = new MediaPlayer();
                    player.SetDataSource(Context, uri);
                    // Polling and playback begin only once the player reports it is prepared.
                    player.SetOnPreparedListener(new PrepareListener(() => {
                        StartProgress();
                        player.Start();
                    }));
                    // Prepare is synchronous and can throw; the catch below handles that.
                    player.Prepare();
                } catch (Exception e) {
                    // A failure is logged and the unprepared player released, so the dialog stays
                    // open with no player and the next Start builds a new one.
                    Logger.Write(e.ToString());
                    Stop();
                }
            }
        }

        //APIs for obtaining information are below

        public int Duration() {
            if (player == null) {
                // -1 stands for no player: UpdateTotal shows it as 00:00 and UpdateProgress treats
                // it as a zero total.
                return -1;
            }
            return player.Duration;
        }

        public int CurrentPosition() {
            if (player == null) {
                return -1;
            }
            return player.CurrentPosition;
        }

        public void SeekTo(int msec) {
            if (player == null) {
                return;
            }
            player.SeekTo(msec);
        }

        //APIs for views are below

        private TextView CreateTitle() {
            var text = new TextView(Context) {
                Text = GetTitle(row),
                Ellipsize = TextUtils.TruncateAt.Middle,
                Gravity = GravityFlags.Center
            };

            text.SetSingleLine();
            text.SetTextSize(ComplexUnitType.Sp, 16F);
            text.SetTextAppearance(16974322);
            text.SetTextColor(new Color(51, 51, 51));

            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            layoutParams.Weight = 1;
            // The margins are 12 left and right, 25 above and 3 below, each passed through ToPX.
            layoutParams.SetMargins(PXConvertor.GetInstance().ToPX(12), PXConvertor.GetInstance().ToPX(25), PXConvertor.GetInstance().ToPX(12), PXConvertor.GetInstance().ToPX(3));
            text.LayoutParameters = layoutParams;

            return text;
        }

        private Android.Views.View CreateLower() {
            var layout = new LinearLayout(Context) {
                Orientation = Orientation.Horizontal,
            };

            layout.SetGravity(GravityFlags.CenterVertical);

            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            layoutParams.SetMargins(0, 0, 0, PXConvertor.GetInstance().ToPX(20));
            layout.LayoutParameters = layoutParams;


            layout.AddView(CreateCurrentTime());
            layout.AddView(CreateSeekBar());
            layout.AddView(CreateTotalTime());


            return layout;
        }

        private TextView CreateCurrentTime() {
            currentTime = new TextView(Context) {
                Text = "00:00"
            };
            currentTime.SetTextColor(new Color(51, 51, 51));
            currentTime.SetTextSize(ComplexUnitType.Sp, 15F);

            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            layoutParams.Weight = 0;
            currentTime.LayoutParameters = layoutParams;

            int padding = PXConvertor.GetInstance().ToPX(20);
            currentTime.SetPadding(padding, 0, 0, 0);

            return currentTime;
        }

        private SeekBar CreateSeekBar() {
            seekBar = new SeekBar(Context);

            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            layoutParams.Weight = 1;
            seekBar.LayoutParameters = layoutParams;

            // 1000 is the scale shared by UpdateProgress and ChangeListener, giving one step per
            // thousandth of the duration.
            seekBar.Max = 1000;
            seekBar.SetThumb(Context.GetDrawable(Resource.Drawable.seek_thumb));
            seekBar.ProgressDrawable = Context.GetDrawable(Resource.Drawable.seek_progress);

            seekBar.SetOnSeekBarChangeListener(new ChangeListener(this));

            return seekBar;
        }

        private TextView CreateTotalTime() {
            totalTime = new TextView(Context) {
                Text = "00:00"
            };
            totalTime.SetTextColor(new Color(51, 51, 51));
            totalTime.SetTextSize(ComplexUnitType.Sp, 15F);

            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            layoutParams.Weight = 0;
            totalTime.LayoutParameters = layoutParams;

            int padding = PXConvertor.GetInstance().ToPX(20);
            totalTime.SetPadding(0, 0, padding, 0);

            return totalTime;
        }

        //Models are below

        public string GetTitle(Row row) {
            // Contents is parsed as FileMeta JSON; metadata that fails IsValid gives an empty
            // title.
            var fileMeta = FileMeta.ConvertFromJson(row.Contents);
            if (!fileMeta.IsValid()) {
                return string.Empty;
            }
            return fileMeta.Name;
        }

        /// <summary>
        /// Adapts an Action to Android's dismiss listener; deriving from Java.Lang.Object is what
        /// lets it implement the Java interface.
        /// </summary>
        private class DismissListener : Java.Lang.Object, IDialogInterfaceOnDismissListener {
            private readonly Action dismissEvent;

            public DismissListener(Action dismissEvent) {
                this.dismissEvent = dismissEvent;
            }

            public void OnDismiss(IDialogInterface dialog) {
                dismissEvent?.Invoke();
            }
        }

        private class ChangeListener : Java.Lang.Object, SeekBar.IOnSeekBarChangeListener {
            private readonly PlayDialog dialog;
            /// <summary>
            /// True only between the start and stop of a user's drag.
            /// </summary>
            bool touched = false;

            public ChangeListener(PlayDialog dialog) {
                this.dialog = dialog;
            }

            public void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser) {
                if (dialog == null) {
                    return;
                }
                // Changes made while the player is running never seek.
                if (dialog.IsPlaying()) {
                    return;
                }
                // The polling task keeps setting the bar while a drag has paused the player; only
                // the user's own changes seek.
                if (!touched || !fromUser) {
                    return;
                }
                // The bar position maps back to milliseconds: with Duration 120,000 and Max 1000,
                // progress 250 seeks to 30,000. The long cast keeps the product from overflowing
                // int.
                int seekPosition = (int)((long)dialog.Duration() * progress / seekBar.Max);
                dialog.SeekTo(seekPosition);
            }

            public void OnStartTrackingTouch(SeekBar seekBar) {
                touched = true;
                if (dialog == null) {
                    return;
                }
                // This pause is what lets OnProgressChanged pass its IsPlaying check during the
                // drag.
                dialog.Pause();
            }

            public void OnStopTrackingTouch(SeekBar seekBar) {
                touched = false;
                if (dialog == null) {
                    return;
                }
                // Playback resumes from the sought position when the drag ends; if there is no
                // player, Start builds a new one from the row.
                dialog.Start();
            }
        }

        /// <summary>
        /// Adapts an Action to MediaPlayer's prepared listener, in the same way as DismissListener.
        /// </summary>
        private class PrepareListener : Java.Lang.Object, MediaPlayer.IOnPreparedListener {
            private readonly Action prepareEvent;

            public PrepareListener(Action prepareEvent) {
                this.prepareEvent = prepareEvent;
            }

            public void OnPrepared(MediaPlayer mp) {
                prepareEvent?.Invoke();
            }
        }


    }
}
