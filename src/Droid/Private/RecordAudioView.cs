/*
 * Provides a bottom panel that records microphone audio into a new temp file while it is shown and
 * passes the file's Uri to a callback when it is sent. Show makes the panel and an optional
 * overlay visible and starts both a MediaRecorder and an AsyncTask. That task reports elapsed
 * milliseconds every 100 ms to Update, which shows them as mm:ss. Hide reverses this: it hides
 * both views, stops and releases the recorder, and cancels the timer. The close button only hides.
 * The send button and the size and duration limits hide and then hand on the Uri, while recorder
 * errors hide without sending.
 */
using System;
using Android.Content;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Orientation = Android.Widget.Orientation;
using Ghost.Droid.Util;
using Ghost.Shared.Core;
using Ghost.Shared.Util;
using Java.IO;
using File = Java.IO.File;
using Uri = Android.Net.Uri;

namespace Ghost.Droid.Private
{
    public class RecordAudioView : LinearLayout
    {
        /// <summary>
        /// Receives the Uri of a finished recording. It may be null, and then sends do nothing
        /// beyond hiding.
        /// </summary>
        private readonly Action<Uri> sendAudioEvent;

        private TextView elapseView;
        /// <summary>
        /// View shown and hidden together with the panel. It may be null.
        /// </summary>
        private readonly View overlayView;
        private MediaRecorder recorder;
        /// <summary>
        /// Replaced by every Start, so each recording goes into a new sound file from TempFile.
        /// </summary>
        private File file;
        private UpdateElapseTask elapseTask;

        public RecordAudioView(Context context, View overlayView, Action<Uri> sendAudioEvent) : base(context)
        {
            this.overlayView = overlayView;
            this.sendAudioEvent = sendAudioEvent;
            InitView();
        }
        private File CreateFile()
        {
            return new TempFile().CreateSound();
        }
        private Uri GetFileUri()
        {
            return Uri.FromFile(file);
        }
        private void InitView()
        {
            AddView(CreateClose());
            AddView(CreateElapse());

            LinearLayout row = new LinearLayout(Context)
            {
                Orientation = Orientation.Horizontal,
                LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
            };
            row.AddView(CreateSpace());
            row.AddView(CreateRec());
            row.AddView(CreateSend());

            AddView(row);

            Orientation = Android.Widget.Orientation.Vertical;
            // These are FrameLayout params, so they take effect when the parent is a FrameLayout.
            LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) { };
            SetBackgroundColor(new Android.Graphics.Color(238, 238, 238));

            int margin = PXConvertor.GetInstance().ToPX(14);
            // Adds 14 dp of space below the button row only.
            SetPadding(0, 0, 0, margin);
        }
        /// <summary>
        /// Consumes every touch, so taps on the panel never reach views behind it.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            return true;
        }
        private ImageButton CreateClose()
        {
            ImageButton imageButton = new ImageButton(Context);
            imageButton.SetImageResource(Resource.Drawable.ic_icons8_remove_50);
            imageButton.SetBackgroundColor(Android.Graphics.Color.Transparent);
            imageButton.LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            {
                Gravity = GravityFlags.Left
            };
            // Close hides, which stops the recorder, but never calls the send callback.
            imageButton.Click += (object sender, EventArgs e) =>
            {
                Hide();
            };

            return imageButton;
        }
        private TextView CreateElapse()
        {
            elapseView = new TextView(Context);
            elapseView.Text = "00:00";
            elapseView.SetTextColor(new Android.Graphics.Color(51, 51, 51));
            elapseView.SetTextSize(ComplexUnitType.Sp, 18);

            LayoutParams layoutParams = new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            int margin = PXConvertor.GetInstance().ToPX(8);
            layoutParams.SetMargins(0, margin, 0, margin);
            layoutParams.Gravity = GravityFlags.Center;

            elapseView.LayoutParameters = layoutParams;

            return elapseView;
        }
        private View CreateSpace()
        {
            View space = new View(Context);
            // The spacer, the rec image and the send container all use MatchParent width with
            // weight 1, so the row splits into three equal parts and the rec image sits in the
            // middle.
            space.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 1)
            {
                Weight = 1
            };

            return space;
        }
        private ImageView CreateRec()
        {
            ImageView imageView = new ImageView(Context);
            imageView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
            {
                Weight = 1,
            };
            imageView.SetImageResource(Resource.Drawable.ic_icons8_rec_50);

            return imageView;
        }
        private LinearLayout CreateSend()
        {
            LinearLayout linearLayout = new LinearLayout(Context);
            linearLayout.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
            {
                Weight = 1,
            };
            linearLayout.SetGravity(GravityFlags.CenterVertical | GravityFlags.Left);

            ImageButton imageButton = new ImageButton(Context)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            };
            imageButton.SetBackgroundColor(Android.Graphics.Color.Transparent);
            int rightPadding = PXConvertor.GetInstance().ToPX(14);
            imageButton.SetPadding(rightPadding, 0, 0, 0);
            imageButton.SetImageResource(Resource.Drawable.ic_icons8_sent_50);
            // Hide runs first, so the recorder is stopped and the file finished before its Uri is
            // handed on.
            imageButton.Click += (object sender, EventArgs e) =>
            {
                Hide();
                sendAudioEvent?.Invoke(GetFileUri());
            };
            linearLayout.AddView(imageButton);

            return linearLayout;
        }
        /// <summary>
        /// Safe to call more than once: the recorder is released only when it is set, and it is
        /// nulled afterwards so a second Hide does nothing to it. Stop throws when no audio was
        /// captured yet or the recorder is in error; it is released all the same.
        /// </summary>
        private void Stop()
        {
            if (recorder != null)
            {
                try
                {
                    recorder.Stop();
                }
                catch (Exception)
                {
                }
                recorder.Release();
            }
            // Cleared outside the check as well, so the field is null after every Stop.
            recorder = null;
            // The timer is cancelled even when no recorder existed, as happens after a failed
            // Prepare.
            StopElapse();
        }
        private void Start()
        {
            // Every recording gets its own file. An earlier file is left where it is.
            file = CreateFile();

            recorder = new MediaRecorder();
            // MediaRecorder needs this order: the source, then the output format, then the file
            // and encoder settings, all before Prepare. A different order throws
            // IllegalStateException.
            recorder.SetAudioSource(AudioSource.Mic);
            recorder.SetOutputFormat(OutputFormat.AacAdts);
            recorder.SetOutputFile(file.Path);
            recorder.SetAudioSamplingRate(8000);
            recorder.SetAudioEncoder(AudioEncoder.Aac);
            // Caps the file at 1,000,000 bytes. When the cap is hit, the info listener below
            // receives MaxFilesizeReached and sends what was recorded.
            recorder.SetMaxFileSize(1000000);
           recorder.SetOnErrorListener(new ErrorListener((MediaRecorderError what, int extra) =>
            {
                // Any recorder error shows a short toast and hides, which releases the recorder.
                // Nothing is sent.
                Toast.MakeText(Context, "erorr", ToastLength.Short).Show();
                Hide();
            }));

            recorder.SetOnInfoListener(new InfoListener((MediaRecorderInfo what, int extra) =>
            {
                if (what == MediaRecorderInfo.MaxFilesizeReached)
                {
                    Toast.MakeText(Context, "Size limit reached", ToastLength.Short).Show();
                    Hide();
                    sendAudioEvent?.Invoke(GetFileUri());

                } else if (what == MediaRecorderInfo.MaxDurationReached)
                {
                    Toast.MakeText(Context, "Time limit reached", ToastLength.Short).Show();
                    Hide();
                    sendAudioEvent?.Invoke(GetFileUri());

                }else if (what == MediaRecorderInfo.Unknown)
                {
                    // Unknown info hides without sending. Other info codes fall through and do
                    // nothing.
                    Toast.MakeText(Context, "Critical error unknown", ToastLength.Short).Show();
                    Hide();

                }
            }));

            try
            {
                // If Prepare fails, the recorder is released and nulled before Hide, so Stop finds
                // nothing to stop. The elapse timer has not started yet at this point.
                recorder.Prepare();
            }
            catch (Exception e)
            {
                Toast.MakeText(Context, "Critical error unknown : " + e, ToastLength.Short).Show();
                recorder.Release();
                recorder = null;
                Hide();
                return;
            }

            recorder.Start();
            // The timer starts only after recording begins, so the shown time counts from when the
            // recorder starts.
            StartElapse();
        }
        public void Show()
        {
            Visibility = ViewStates.Visible;
            if (overlayView != null)
            {
                overlayView.Visibility = ViewStates.Visible;
            }
            // Each Show begins a new recording into a new file.
            Start();
        }
        public void Hide()
        {
            Visibility = ViewStates.Gone;
            if (overlayView != null)
            {
                overlayView.Visibility = ViewStates.Gone;
            }
            // Buttons and recorder callbacks also reach Hide, and Stop copes with a recorder that
            // is already gone.
            Stop();
        }
        public bool IsShow()
        {
            // Reports only the panel's own visibility, not the overlay's.
            if (Visibility == ViewStates.Visible)
            {
                return true;
            }

            return false;
        }
        public void Update(long elapse)
        {
            if (elapseView == null)
            {
                return;
            }
            // The input is in milliseconds: 75,300 ms is 75 s, giving minutes 1 and seconds 15,
            // shown as "01:15". Minutes above 99 print with more than two digits.
            long minutes = elapse / 1000 / 60;
            long seconds = (elapse / 1000) % 60;
            elapseView.Text = String.Format("{0:00}", minutes) + ":" + String.Format("{0:00}", seconds);
        }
        /// <summary>
        /// Adapts the Java error-callback interface to a C# delegate and drops the recorder
        /// argument.
        /// </summary>
        private class ErrorListener : Java.Lang.Object, MediaRecorder.IOnErrorListener
        {
            private readonly System.Action<MediaRecorderError, int> errorEvent;

            public ErrorListener(System.Action<MediaRecorderError, int> errorEvent)
            {
                this.errorEvent = errorEvent;
            }

            public void OnError(MediaRecorder mr, [GeneratedEnum] MediaRecorderError what, int extra)
            {
               errorEvent?.Invoke(what, extra);
            }
        }
        /// <summary>
        /// Same adapter as ErrorListener, but for info callbacks such as the size and duration
        /// limits.
        /// </summary>
        private class InfoListener : Java.Lang.Object, MediaRecorder.IOnInfoListener
        {
            private readonly System.Action<MediaRecorderInfo, int> infoEvent;

            public InfoListener(System.Action<MediaRecorderInfo, int> infoEvent)
            {
                this.infoEvent = infoEvent;
            }

            public void OnInfo(MediaRecorder mr, [GeneratedEnum] MediaRecorderInfo what, int extra)
            {
               infoEvent?.Invoke(what, extra);
            }
        }

        public class UpdateElapseTask : AsyncTask
        {
            private RecordAudioView audioView;

            public UpdateElapseTask(RecordAudioView audioView)
            {
                this.audioView = audioView;
            }

            /// <summary>
            /// Loops until Sleep throws. Cancel(true) interrupts the thread, so Sleep raises an
            /// exception and the catch ends the task. Each pass publishes the milliseconds since
            /// the task started.
            /// </summary>
            protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params)
            {
                try
                {
                    long timestamp = TimeStamp.GetInstance().Current();
                    while (true)
                    {
                        Java.Lang.Thread.Sleep(100);
                        long elapse = TimeStamp.GetInstance().Current() - timestamp;
                        // The long is converted to a Java.Lang.Object to cross to the UI thread.
                        PublishProgress(elapse);
                    }
                }
                catch (System.Exception)
                {
                    return null;
                }
            }
            /// <summary>
            /// Runs on the UI thread, so updating the TextView here is allowed. The value is cast
            /// back to long.
            /// </summary>
            protected override void OnProgressUpdate(params Java.Lang.Object[] values)
            {
                base.OnProgressUpdate(values);
                if (values.Length == 1)
                {
                    long elapse = (long)values[0];
                    audioView.Update(elapse);
                }
            }
        }
        private void StartElapse()
        {
            // Cancels any earlier task first, so only one timer writes to the label.
            if (elapseTask != null)
            {
                elapseTask.Cancel(true);
            }
            elapseTask = new UpdateElapseTask(this);
            elapseTask.Execute();
        }
        private void StopElapse()
        {
            if (elapseTask != null)
            {
                elapseTask.Cancel(true);
                // Nulled so a later StopElapse does nothing and StartElapse does not cancel a
                // finished task.
                elapseTask = null;
            }
        }
    }
}
