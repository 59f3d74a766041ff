/*
 * Shows a generic file row as a document icon with a progress bar laid over it, and opens a
 * finished file in another app. Taps and the long-press tooltip lead to open, resume, cancel or
 * remove, and the transfer actions go through the RowBroker for the row's peer. Opening parses the
 * row's FileMeta, finds the local file and derives a MIME type from the extension of the stored
 * name. It then sends an ACTION_VIEW intent carrying a FileProvider content URI. If any step fails
 * the result is false, and the caller shows a short notice.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Support.V4.Content;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Ghost.Droid.Dialog;
using Ghost.Droid.Util;
using Ghost.Shared.Core;
using Ghost.Shared.Util;
using Java.IO;
using File = Java.IO.File;
using Java.Lang;

namespace Ghost.Droid.Private
{
    public class RowItemFileView : RowItemView
    {
        /// <summary>
        /// Set by CreateContentView; AddSubViews adds nothing while it is null.
        /// </summary>
        private FrameLayout mainLayout;
        private FileView fileView;
        private CustomProgressView progressView;

        public RowItemFileView(Context context, Row.FlowEnum flow) : base(context, flow)
        {
            AddSubViews();
        }

        private void AddSubViews()
        {
            // Relies on CreateContentView having run before the constructor body; otherwise no
            // sub-views exist, and each update below finds them null and returns.
            if (mainLayout == null)
            {
                return;
            }

            mainLayout.AddView(CreateFileView());
            // Added second, so the progress bar draws over the document icon.
            mainLayout.AddView(CreateProgressView());
        }

        protected override Android.Views.View CreateContentView()
        {
            mainLayout = new FrameLayout(Context);
            mainLayout.Click += ClickEvent;
            mainLayout.LongClick += LongClickEvent;

            return mainLayout;
        }

        private FileView CreateFileView()
        {
            fileView = new FileView(Context, Resource.Drawable.ic_doc);

            return fileView;
        }

        private CustomProgressView CreateProgressView()
        {
            progressView = new CustomProgressView(Context);

            return progressView;
        }

        private void UpdateProgress(Row row, Java.Lang.Object payload)
        {
            if (progressView == null)
            {
                return;
            }

            // Made visible before the payload check, so a non-IPercent payload keeps the last
            // value on screen.
            progressView.Visibility = Android.Views.ViewStates.Visible;

            if (!(payload is IPercent percent))
            {
                return;
            }

            progressView.Update(percent);
        }

        private void UpdateFile(Row row)
        {
            if (fileView == null)
            {
                return;
            }

            fileView.Update(row);
        }

        private void HideProgress()
        {
            if (progressView != null)
            {
                progressView.Visibility = Android.Views.ViewStates.Gone;
            }
        }

        public override void Update(Row row, Java.Lang.Object payload, bool DateVisible)
        {
            // UpdateStatus runs on every call. A RepeatTrigger payload stops there; otherwise the
            // icon refreshes and the bar shows only while the row is Flowing.
            UpdateStatus(row, payload, DateVisible);

            if (payload is RepeatTrigger)
            {
                return;
            }

            UpdateFile(row);

            if (row.State == Row.StateEnum.Flowing)
            {
                UpdateProgress(row, payload);
            }
            else
            {
                HideProgress();
            }
        }

        private bool IsFileExist(Android.Net.Uri uri)
        {
            if (uri == null)
            {
                return false;
            }

            File file = new File(uri.Path);
            return file.Exists();
        }
        /// <summary>
        /// Returns false at the first step that cannot go on: invalid metadata, no local file, no
        /// extension, no MIME type, or no app that accepts the intent.
        /// </summary>
        private bool LaunchViewer(Row row)
        {
            FileMeta fileMeta = FileMeta.ConvertFromJson(row.Contents);
            if (fileMeta.IsValid() == false)
            {
                return false;
            }

            File file = new UriProvider(row).ProvideFile();

            if (file == null)
            {
                return false;
            }

            // The extension comes from the name stored in FileMeta, not from the local file's
            // name.
            string ext = GetExtention(fileMeta.Name);
            if (ext == null)
            {
                return false;
            }

            // Wraps the file in a content URI under the authority made of the package name plus
            // ".fileprovider", which must match a provider declared for the app.
            Android.Net.Uri uri = FileProvider.GetUriForFile(Context, Context.ApplicationContext.PackageName + ".fileprovider", file);

            // MimeTypeMap expects the extension without a dot and in lower case, the form it has
            // registered. An unregistered extension returns null.
            string mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(ext.ToLower());
            if (mimeType == null)
            {
                return false;
            }

            // An empty result is refused the same way as null.
            if (mimeType == string.Empty)
            {
                return false;
            }

            Android.Content.Intent intent = new Android.Content.Intent(Android.Content.Intent.ActionView);
            intent.SetDataAndType(uri, mimeType);
            // Lets the receiving app read this one content URI through the intent, with no wider
            // file access.
            intent.AddFlags(Android.Content.ActivityFlags.GrantReadUriPermission);
            try
            {
                Context.StartActivity(intent);
            }
            catch(System.Exception ex)
            {
                Logger.Write(ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the text after the last dot, keeping its case: "photo.JPG" gives "JPG",
        /// "a.tar.gz" gives "gz", and a name with no dot gives null.
        /// </summary>
        private string GetExtention(string name)
        {
            int index = name.LastIndexOf('.');
            if (index == -1)
            {
                return null;
            }

            return name.Substring(index + 1);
        }

        private void LongClickEvent(object sender, System.EventArgs e)
        {
            Row row = GetCurrentRow();
            if(row == null)
            {
                return;
            }

            // The callback captures this row, so the chosen action applies to the row that was
            // bound when the long press happened.
            TooltipMenu.Tooltip tooltip = new TooltipMenu.Tooltip(Context, this, row, (selectType) => {
                if(selectType == TooltipMenu.Tooltip.SelectType.Open)
                {
                    Open(row);
                }
                else if (selectType == TooltipMenu.Tooltip.SelectType.Resume)
                {
                    Resume(row);
                }
                else if (selectType == TooltipMenu.Tooltip.SelectType.Cancel)
                {
                    Cancel(row);
                }
                else if (selectType == TooltipMenu.Tooltip.SelectType.Remove)
                {
                    Remove(row);
                }
            });

            tooltip.Show();
        }

        private void Remove(Row row)
        {
            RowBroker broker = RowBrokerManager.GetInstance().Get(row.Peer);
            if(broker == null)
            {
                return;
            }

            // The three callbacks, in order: remove the row, call Alone with its key, or do both
            // with Alone first.
            RemoveDialog removeDialog = new RemoveDialog(Context, row, () => {
                broker.Remove(row);
            }, () => {
                broker.Alone(row.RowKey);
            }, () => {
                broker.Alone(row.RowKey);
                broker.Remove(row);
            });

            removeDialog.Show();
        }

        private void Open(Row row)
        {
            // Any false from LaunchViewer, whatever step failed, shows the same notice.
            if(!LaunchViewer(row))
            {
                Toast.MakeText(Context, "File not supported", ToastLength.Short).Show();
            }
        }

        private void Cancel(Row row)
        {
            // Without a broker for this peer the method returns silently; the toast appears only
            // after the broker call.
            RowBroker broker = RowBrokerManager.GetInstance().Get(row.Peer);
            if (broker == null)
            {
                return;
            }

            broker.Cancel(row);

            Toast.MakeText(Context, "Cancel", ToastLength.Short).Show();
        }

        private void Resume(Row row)
        {
            RowBroker broker = RowBrokerManager.GetInstance().Get(row.Peer);
            if (broker == null)
            {
                return;
            }

            broker.Resume(row);

            Toast.MakeText(Context, "Resume", ToastLength.Short).Show();
        }

        private void ClickEvent(object sender, System.EventArgs e)
        {
            Row row = GetCurrentRow();
            if (row == null)
            {
                return;
            }
            
            // Openable takes priority; a row that is neither openable nor resumeable ignores the
            // tap.
            if (row.IsOpenable())
            {
                Open(row);
            }
            else if (row.IsResumeable())
            {
                Resume(row);
            }
        }

        protected override Color CreateBackgroundColor()
        {
            // Outbound rows get the RGB color 252,192,11 and inbound rows get white.
            if (GetFlow() == Row.FlowEnum.OutBound)
            {
                return new Color(252, 192, 11);
            }

            return Color.White;
        }
    }
}
