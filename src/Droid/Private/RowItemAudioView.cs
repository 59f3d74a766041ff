/*
 * Shows an audio row as a play icon with a progress bar laid over it, and turns taps into play,
 * resume, cancel or remove actions. CreateContentView builds the frame, and the constructor fills
 * it with the file view and the progress bar. Update refreshes status, icon and progress from the
 * row and a payload. A tap opens the row if it can be opened and resumes it otherwise, while a
 * long press offers the same actions through a tooltip menu. Transfer actions go through the
 * RowBroker found for the row's peer, and playback opens a PlayDialog once a URI exists.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Ghost.Droid.Dialog;
using Ghost.Droid.Util;
using Ghost.Shared.Core;
using Ghost.Shared.Util;
using Java.IO;
using Java.Lang;

namespace Ghost.Droid.Private
{
    public class RowItemAudioView : RowItemView
    {
        /// <summary>
        /// Set by CreateContentView; AddSubViews adds nothing while it is null.
        /// </summary>
        private FrameLayout mainLayout;
        private FileView fileView;
        private CustomProgressView progressView;

        public RowItemAudioView(Context context, Row.FlowEnum flow) : base(context, flow)
        {
            AddSubViews();
        }

        private void AddSubViews()
        {
            // Relies on CreateContentView having run before the constructor body. If it has not,
            // the sub-views are never created, and each update below finds them null and returns.
            if (mainLayout == null)
            {
                return;
            }

            mainLayout.AddView(CreateFileView());
            // Added after the file view, so the progress bar draws on top of it.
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
            fileView = new FileView(Context, Resource.Drawable.ic_play);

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

            // Made visible before the payload check, so a payload that is not an IPercent leaves
            // the bar showing its last value.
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
            // UpdateStatus runs on every call. A RepeatTrigger payload stops there and leaves the
            // file and progress views as they were.
            UpdateStatus(row, payload, DateVisible);

            if (payload is RepeatTrigger)
            {
                return;
            }

            UpdateFile(row);

            // The bar shows only while the row is Flowing; in any other state it is hidden.
            if( row.State == Row.StateEnum.Flowing)
            {
                UpdateProgress(row, payload);
            }
            else
            {
                HideProgress();
            }
        }

        private void LongClickEvent(object sender, System.EventArgs e)
        {
            Row row = GetCurrentRow();
            if (row == null)
            {
                return;
            }

            // The callback captures this row, so the chosen action applies to the row that was
            // bound when the long press happened.
            TooltipMenu.Tooltip tooltip = new TooltipMenu.Tooltip(Context, this, row, (selectType) => {
                if (selectType == TooltipMenu.Tooltip.SelectType.Open)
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

        /// <summary>
        /// Only checks that a URI exists; the dialog is given the row, not the URI.
        /// </summary>
        private bool LaunchPlayer(Row row)
        {
            UriProvider uriProvider = new UriProvider(row);
            if (uriProvider.Provide() == null)
            {
                return false;
            }

            Ghost.Droid.Dialog.PlayDialog playDialog = new Ghost.Droid.Dialog.PlayDialog(Context, row);
            playDialog.Show();

            return true;
        }

        private void Remove(Row row)
        {
            // Without a broker for this peer the method returns with no message.
            RowBroker broker = RowBrokerManager.GetInstance().Get(row.Peer);
            if (broker == null)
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
            if (!LaunchPlayer(row))
            {
                Toast.MakeText(Context, "File not supported", ToastLength.Short).Show();
            }
        }

        private void Cancel(Row row)
        {
            RowBroker broker = RowBrokerManager.GetInstance().Get(row.Peer);
            if (broker == null)
            {
                return;
            }

            broker.Cancel(row);

            // The toast shows only after the broker call returns; a missing broker shows nothing.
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

            // Openable takes priority. A row that is neither openable nor resumeable ignores the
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
