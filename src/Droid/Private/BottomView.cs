/*
 * Stacks four children in one FrameLayout: the InputView button row, a hidden offline banner, a
 * hidden text-entry panel and a hidden audio-recording panel, with each later child drawn over the
 * earlier ones. Taps in InputView come back here as a TypeEnum. Text and audio open their panels,
 * and the other types start camera, video or picker activities on the hosting Activity with
 * request codes from PrivateActivity, so those results arrive at that Activity. Both panels get
 * the same overlay view and pass typed text or recorded audio URIs to the callbacks given to the
 * constructor. Callers use SetOnline and SetOffline for the banner, and IsActive and Deactivate to
 * test for an open panel and to close both.
 */
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;

using Ghost.Droid.Util;
using Uri = Android.Net.Uri;

namespace Ghost.Droid.Private
{
    public class BottomView : FrameLayout
    {
        /// <summary>
        /// Passed to RequestPermissions; Android returns it in the Activity's permission-result
        /// callback, which lets the audio request be told apart from the file request below.
        /// </summary>
        public static int requestAudioPermissonCode = 24234;
        public static int requestFilePermissonCode = 24235;
        private InputView inputView;
        private TextView offlineView;
        private PutTextView putTextView;
        private RecordAudioView recordAudioView;
        /// <summary>
        /// Handed to both panels; PutTextView shows and hides it together with itself.
        /// </summary>
        private readonly View overlayView;
        /// <summary>
        /// The context must be an Activity, because the input handlers cast it to one to request
        /// permissions and start activities, and that cast throws for any other context.
        /// </summary>
        public BottomView(Context context, View overlayView, Action<string> sendTextEvent, Action<Uri> sendAudioEvent) : base(context)
        {
            this.overlayView = overlayView;
            InitView(sendTextEvent, sendAudioEvent);
        }

        private void InitView(Action<string> sendTextEvent, Action<Uri> sendAudioEvent)
        {
            // These params only take effect inside a LinearLayout parent: bottom gravity and zero
            // weight keep the bar at its wrapped height while weighted siblings take the rest.
            var layoutParams = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent) { Gravity = GravityFlags.Bottom, Weight = 0 };
            LayoutParameters = layoutParams;

            // Add order sets the stacking in the FrameLayout: the input row is lowest, the offline
            // banner covers it, and the two panels are on top.
            AddView(CreateInput());
            AddView(CreateOffLine());
            AddView(CreatePutText(sendTextEvent));
            AddView(CreateRecordAudio(sendAudioEvent));
        }
        private LinearLayout CreateInput()
        {
            inputView = new InputView(Context, (type) =>
            {
                if (type == InputView.TypeEnum.Text)
                {
                    ShowPutText();
                }
                else if (type == InputView.TypeEnum.PickPhoto)
                {
                    // Photo picking uses the same GET_CONTENT picker with an image MIME filter,
                    // and no permission check is made here.
                    PickFile("image/*", "Select image");
                }
                else if (type == InputView.TypeEnum.PickFile)
                {
                    // Without read permission, the handler only requests it and stops. The picker
                    // then opens only on a later tap after the grant, or through the public
                    // PickExternalStroageFile.
                    if (ContextCompat.CheckSelfPermission(Context, Android.Manifest.Permission.ReadExternalStorage) != (int)Permission.Granted)
                    {
                        ActivityCompat.RequestPermissions((Android.App.Activity)Context, new String[] { Android.Manifest.Permission.ReadExternalStorage }, requestFilePermissonCode);
                        return;
                    }

                    PickExternalStroageFile();
                }
                else if (type == InputView.TypeEnum.RecordVideo)
                {
                    RecordVideo();
                }
                else if (type == InputView.TypeEnum.TakePhoto)
                {
                    TakePhoto();
                }
                else if (type == InputView.TypeEnum.RecordAudio)
                {
                    // The audio panel opens only when record permission is already held; otherwise
                    // this tap just makes the request.
                    if (ContextCompat.CheckSelfPermission(Context, Android.Manifest.Permission.RecordAudio) != (int)Permission.Granted)
                    {
                        ActivityCompat.RequestPermissions((Android.App.Activity)Context, new String[] { Android.Manifest.Permission.RecordAudio }, requestAudioPermissonCode);
                        return;
                    }

                    ShowRecordAudio();
                }
            });
            return inputView;
        }
        /// <summary>
        /// Starts the camera so it writes a full-size image into a new temp file. It returns
        /// silently if no app can handle the intent or the file can't be created.
        /// </summary>
        private void TakePhoto()
        {
            Intent takePictureIntent = new Intent(MediaStore.ActionImageCapture);
            if (takePictureIntent.ResolveActivity(Context.PackageManager) == null)
            {
                return;
            }
            var photoFile = new TempFile().CreateCapture();
            if (photoFile == null)
            {
                return;
            }

            // Other apps get a FileProvider content URI, because a raw file URI can't be shared
            // with them on current Android.
            var photoUri = FileProvider.GetUriForFile(Context, "com.cynetor.Ghost.fileprovider", photoFile);

            CaptureUri.GetInstance().Set(Uri.FromFile(photoFile));

            // With ExtraOutput set, the camera app writes the image to this URI instead of
            // returning only a thumbnail.
            takePictureIntent.PutExtra(MediaStore.ExtraOutput, photoUri);
            ((Android.App.Activity)Context).StartActivityForResult(takePictureIntent, PrivateActivity.takePhotoCode);
        }
        private void RecordVideo()
        {
            Intent takeVideoIntent = new Intent(MediaStore.ActionVideoCapture);
            if (takeVideoIntent.ResolveActivity(Context.PackageManager) == null)
            {
                return;
            }
            var videoFile = new TempFile().CreateVideo();
            if (videoFile == null)
            {
                return;
            }

            var videoUri = FileProvider.GetUriForFile(Context, "com.cynetor.Ghost.fileprovider", videoFile);
            RecordVideoUri.GetInstance().Set(Uri.FromFile(videoFile));

            takeVideoIntent.PutExtra(MediaStore.ExtraOutput, videoUri);
            ((Android.App.Activity)Context).StartActivityForResult(takeVideoIntent, PrivateActivity.recordVideoCode);
        }

        public void PickExternalStroageFile()
        {
            PickFile("*/*", "Select file");
        }
        /// <summary>
        /// Opens a chooser over apps that answer ACTION_GET_CONTENT for the MIME type.
        /// CategoryOpenable limits results to content that can be opened as a stream, and the
        /// Activity receives the result under pickFileCode.
        /// </summary>
        private void PickFile(String type, String title)
        {
            var intent = new Intent();
            intent.SetAction(Intent.ActionGetContent);
            intent.SetType(type);
            intent.AddCategory(Intent.CategoryOpenable);
            // Multiple selection is only requested from KitKat on, where the extra exists.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
            {
                intent.PutExtra(Intent.ExtraAllowMultiple, true);
            }

            // If no app can handle the intent, nothing happens.
            if (intent.ResolveActivity(Context.PackageManager) != null)
            {

                ((Android.App.Activity)Context).StartActivityForResult(Intent.CreateChooser(intent, title), PrivateActivity.pickFileCode);
            }
        }
        /// <summary>
        /// Builds a banner that fills the bar, minus the margin on each side. Because it is
        /// clickable and focusable it takes touches, so the input buttons beneath can't be tapped
        /// while it is visible.
        /// </summary>
        private TextView CreateOffLine()
        {
            offlineView = new TextView(Context);
            offlineView.Clickable = true;
            offlineView.Focusable = true;
            offlineView.Gravity = GravityFlags.Center;
            var layoutParams = new FrameLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
            var margin = PXConvertor.GetInstance().ToPX(4);
            layoutParams.SetMargins(margin, margin, margin, margin);
            offlineView.LayoutParameters = layoutParams;
            offlineView.SetPadding(0, 0, 0, 0);
            offlineView.Text = "Network is offline";
            offlineView.SetTextColor(new Color(252, 158, 11));
            offlineView.SetTextSize(ComplexUnitType.Sp, 14f);
            offlineView.SetBackgroundResource(Resource.Drawable.offline);
            // Hidden until SetOffline is called.
            offlineView.Visibility = ViewStates.Gone;
            return offlineView;
        }
        private PutTextView CreatePutText(Action<string> sendTextEvent)
        {
            putTextView = new PutTextView(Context, overlayView, sendTextEvent);
            // Starts hidden; ShowPutText reveals it when the text button is tapped.
            putTextView.Visibility = ViewStates.Gone;
            return putTextView;
        }
        private RecordAudioView CreateRecordAudio(Action<Uri> sendAudioEvent)
        {
            recordAudioView = new RecordAudioView(Context, overlayView, sendAudioEvent);
            recordAudioView.Visibility = ViewStates.Gone;
            return recordAudioView;
        }
        public void SetOnline()
        {
            offlineView.Visibility = ViewStates.Gone;
        }
        public void SetOffline()
        {
            offlineView.Visibility = ViewStates.Visible;
        }
        /// <summary>
        /// True when either panel is visible.
        /// </summary>
        public bool IsActive()
        {
            if (IsShowPutText())
            {
                return true;
            }
            else if (IsShowRecordAudio())
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Hides both panels, whichever one is showing.
        /// </summary>
        public void Deactivate()
        {
            HidePutText();
            HideRecordAudio();
        }
        private bool IsShowPutText()
        {
            // The fields are filled during construction, so this branch only applies to calls made
            // before InitView has created the panel.
            if (putTextView == null)
            {
                return false;
            }
            return putTextView.IsShow();
        }
        public void ShowPutText()
        {
            if (putTextView == null)
            {
                return;
            }
            putTextView.Show();
        }
        public void HidePutText()
        {
            if (putTextView == null)
            {
                return;
            }
            putTextView.Hide();
        }

        private bool IsShowRecordAudio()
        {
            if (recordAudioView == null)
            {
                return false;
            }
            return recordAudioView.IsShow();
        }
        public void ShowRecordAudio()
        {
            if (recordAudioView == null)
            {
                return;
            }
            recordAudioView.Show();
        }
        public void HideRecordAudio()
        {
            if (recordAudioView == null)
            {
                return;
            }
            recordAudioView.Hide();
        }

    }
}
