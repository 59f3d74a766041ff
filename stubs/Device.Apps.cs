// Stand-in for the other apps on the device: the camera and video apps (ACTION_IMAGE_CAPTURE,
// ACTION_VIDEO_CAPTURE write the host's file into EXTRA_OUTPUT), the document picker (ACTION_GET_CONTENT
// answers content:// URIs of the host's files), and a viewer (ACTION_VIEW) and share target (ACTION_SEND,
// also through the chooser) that record what they were handed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using State = Android.App.Activity.LifeState;

namespace Stubs
{
    public static partial class Device
    {
        /// <summary>A request the app made of another app, waiting for the host's `pick FILE...` or `cancel`.</summary>
        public sealed partial class AppRequest
        {
            internal AppRequest(Activity caller, int requestCode, Intent intent)
            {
                Caller = caller;
                RequestCode = requestCode;
                Intent = intent;
            }

            public Activity Caller { get; }

            public int RequestCode { get; }

            /// <summary>The request itself (the one inside a chooser).</summary>
            public Intent Intent { get; }

            public override string ToString()
            {
                switch (Intent.Action)
                {
                    case MediaStore.ActionImageCapture:
                        return "camera (take a photo)";
                    case MediaStore.ActionVideoCapture:
                        return "camera (record a video)";
                    default:
                        return "document picker (" + (Intent.Type ?? "*/*") + (Intent.GetBooleanExtra(Intent.ExtraAllowMultiple, false) ? ", several files" : "") + ")";
                }
            }
        }

        private static readonly string[] requestActions = { MediaStore.ActionImageCapture, MediaStore.ActionVideoCapture, Intent.ActionGetContent };
        private static readonly string[] recordActions = { Intent.ActionView, Intent.ActionSend };

        /// <summary>The other app in front of the app, waiting for an answer; null when none.</summary>
        public static AppRequest PendingRequest { get; private set; }

        /// <summary>What the viewer and share targets were handed, one line each.</summary>
        public static readonly List<string> Opened = new List<string>();

        private static Intent Target(Intent intent) => intent.Action == Intent.ActionChooser ? intent.GetParcelableExtra(Intent.ExtraIntent) as Intent : intent;

        private static ComponentName ResolveApp(Intent intent)
        {
            var target = Target(intent);
            if (target == null || !requestActions.Concat(recordActions).Contains(target.Action))
                return null;
            return new ComponentName("stubs.apps", intent.Action == Intent.ActionChooser ? "ChooserActivity" : target.Action);
        }

        private static void StartApp(Activity caller, Intent intent, int requestCode)
        {
            if (ResolveApp(intent) == null)
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            var target = Target(intent);
            if (recordActions.Contains(target.Action))
            {
                Opened.Add((intent.Action == Intent.ActionChooser ? "chooser \"" + intent.GetStringExtra(Intent.ExtraTitle) + "\": " : "") + Describe(target));
                return;
            }
            // The other app covers the caller until the host answers.
            PendingRequest = new AppRequest(caller, requestCode, target);
            if (caller != null)
                Looper.MainLooper.Enqueue(() =>
                {
                    if (caller.State == State.Resumed)
                        caller.PerformPause();
                    if (caller.State == State.Paused)
                        caller.PerformStop();
                }, 0, null);
        }

        /// <summary>What a viewer or share target sees: the action, its data or text and stream, and the bytes it could read.</summary>
        private static string Describe(Intent intent)
        {
            var text = intent.Action.Substring(intent.Action.LastIndexOf('.') + 1);
            if (intent.Type != null)
                text += " " + intent.Type;
            var subject = intent.GetStringExtra(Intent.ExtraSubject);
            if (subject != null)
                text += " subject \"" + subject + "\"";
            var body = intent.GetStringExtra(Intent.ExtraText);
            if (body != null)
                text += " text \"" + body + "\"";
            foreach (var uri in new[] { intent.Data, intent.GetParcelableExtra(Intent.ExtraStream) as Android.Net.Uri }.Where(u => u != null))
                text += " " + uri + " (" + Readable(uri) + ")";
            return text;
        }

        private static string Readable(Android.Net.Uri uri)
        {
            try
            {
                using (var stream = Application.ContentResolver.OpenInputStream(uri))
                {
                    long length = 0;
                    var buffer = new byte[81920];
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                        length += read;
                    return length + " bytes, " + Path.GetFileName(FileOf(uri));
                }
            }
            catch (Exception e)
            {
                return "unreadable: " + e.Message;
            }
        }

        /// <summary>Answers the pending request with the host's files; an error text, or null when answered.</summary>
        public static string Pick(params string[] files) => Looper.MainLooper.Run(() =>
        {
            var request = PendingRequest;
            if (request == null)
                return "no app is waiting for a file";
            if (files.Length == 0)
                return "pick needs a file";
            var missing = files.FirstOrDefault(f => !File.Exists(f));
            if (missing != null)
                return "no such file: " + missing;
            Intent data = null;
            if (request.Intent.Action == MediaStore.ActionImageCapture || request.Intent.Action == MediaStore.ActionVideoCapture)
            {
                var output = request.Intent.GetParcelableExtra(MediaStore.ExtraOutput) as Android.Net.Uri;
                if (output == null)
                    return "the camera was given no EXTRA_OUTPUT";
                using (var source = File.OpenRead(files[0]))
                using (var target = Application.ContentResolver.OpenOutputStream(output))
                    source.CopyTo(target);
            }
            else
            {
                var uris = (request.Intent.GetBooleanExtra(Intent.ExtraAllowMultiple, false) ? files : files.Take(1)).Select(AddDocument).ToList();
                data = new Intent();
                if (uris.Count == 1)
                    data.SetData(uris[0]);
                else
                {
                    var clip = new ClipData("picked", new[] { request.Intent.Type ?? "*/*" }, new ClipData.Item(uris[0]));
                    foreach (var uri in uris.Skip(1))
                        clip.AddItem(new ClipData.Item(uri));
                    data.ClipData = clip;
                }
                data.AddFlags(ActivityFlags.GrantReadUriPermission);
            }
            Answer(Result.Ok, data);
            return null;
        });

        /// <summary>The other app closes without a result (Canceled).</summary>
        public static string Cancel() => Looper.MainLooper.Run(() =>
        {
            if (PendingRequest == null)
                return "no app is waiting";
            Answer(Result.Canceled, null);
            return null;
        });

        private static void Answer(Result result, Intent data)
        {
            var request = PendingRequest;
            PendingRequest = null;
            var caller = request.Caller;
            if (caller == null || caller.IsDestroyed)
                return;
            if (request.RequestCode >= 0)
                caller.PendingResults.Add((request.RequestCode, result, data));
            if (!InBackground && caller == TopActivity)
                Bring(caller);
        }
    }
}
