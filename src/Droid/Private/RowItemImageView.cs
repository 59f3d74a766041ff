/*
 * Shows an image row as either a document icon or a Glide thumbnail sized by the row's resolution
 * type, with a progress bar on top while the row is Flowing. Update hides all three sub-views,
 * then shows only those that the row's flow and state call for. Opening launches nothing here: it
 * hands the row key and flow to the openEvent callback given to the constructor. Resume, cancel
 * and remove go through the RowBroker found for the row's peer.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Ghost.Droid.Dialog;
using Ghost.Droid.Util;
using Ghost.Shared.Core;
using Java.Lang;

namespace Ghost.Droid.Private
{
    public class RowItemImageView : RowItemView
    {
        private FrameLayout mainLayout;
        private FileView fileView;
        /// <summary>
        /// Protected so that a subclass overriding CreateGlidView can store its own GlideView here,
        /// which UpdateGlide and HideAllView then use.
        /// </summary>
        protected GlideView glideView;
        private CustomProgressView progressView;
        /// <summary>
        /// May be null; Open then does nothing.
        /// </summary>
        private readonly Action<string, Row.FlowEnum> openEvent;
        /// <summary>
        /// Passed unchanged to the GlideView, where it decides size and scaling.
        /// </summary>
        protected readonly RowItemResolutionType type;

        public RowItemImageView(Context context, Row.FlowEnum flow, RowItemResolutionType type, Action<string, Row.FlowEnum> openEvent) : base(context, flow)
        {
            this.type = type;
            this.openEvent = openEvent;

            // type is assigned first because CreateGlidView, called from here, reads it.
            AddSubViews();
        }

        private void AddSubViews()
        {
            // Relies on CreateContentView having set mainLayout before the constructor body;
            // otherwise no sub-views are added and later updates skip them.
            if (mainLayout == null)
            {
                return;
            }

            mainLayout.AddView(CreateFileView());
            // Add order sets stacking: the thumbnail covers the document icon, and the progress
            // bar covers both.
            mainLayout.AddView(CreateGlidView());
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

        /// <summary>
        /// Virtual so that a subclass can build its GlideView with other arguments, such as an
        /// overlay resource; this version passes none.
        /// </summary>
        protected virtual GlideView CreateGlidView()
        {
            glideView = new GlideView(Context, type);

            return glideView;
        }

        private CustomProgressView CreateProgressView()
        {
            progressView = new CustomProgressView(Context);

            return progressView;
        }

        private void UpdateProgress(Row row, Java.Lang.Object payload)
        {
            if( progressView == null )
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

            fileView.Visibility = Android.Views.ViewStates.Visible;

            fileView.Update(row);
        }

        private void UpdateGlide(Row row)
        {
            if (glideView == null)
            {
                return;
            }

            // GlideView.Update may still switch to its own fallback icon inside this visible frame
            // if no URI exists.
            glideView.Visibility = Android.Views.ViewStates.Visible;

            glideView.Update(row);
        }

        private void HideAllView()
        {
            if( glideView != null )
            {
                glideView.Visibility = Android.Views.ViewStates.Gone;
            }

            if (fileView != null )
            {
                fileView.Visibility = Android.Views.ViewStates.Gone;
            }

            if (progressView != null)
            {
                progressView.Visibility = Android.Views.ViewStates.Gone;
            }
        }

        public override void Update(Row row, Java.Lang.Object payload, bool DateVisible)
        {
            UpdateStatus(row, payload, DateVisible);

            // UpdateStatus runs on every call. A RepeatTrigger payload stops there and leaves
            // every sub-view as it was.
            if (payload is RepeatTrigger)
            {
                return;
            }

            // Resetting all three first means only the view chosen below shows, even if the
            // previous call displayed the other one.
            HideAllView();

            // Inbound rows at or below Flowing in the state enum's order have no image to show
            // yet, so the document icon stands in. All other rows load the thumbnail.
            if (row.Flow == Row.FlowEnum.InBound && row.State <= Row.StateEnum.Flowing)
            {
                UpdateFile(row);
            }
            else
            {
                UpdateGlide(row);
            }

            // Outside Flowing the progress bar stays hidden from HideAllView.
            if (row.State == Row.StateEnum.Flowing)
            {
                UpdateProgress(row, payload);
                return;
            }
        }

        private void LongClickEvent(object sender, System.EventArgs e)
        {
            Row row = GetCurrentRow();
            if (row == null)
            {
                return;
            }

            // The callback captures this row, so the chosen action applies to the row bound at the
            // time of the long press.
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

        private void Remove(Row row)
        {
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
            // Only the key and flow are passed on, not the row itself.
            openEvent?.Invoke(row.RowKey, row.Flow);
        }

        private void Cancel(Row row)
        {
            RowBroker broker = RowBrokerManager.GetInstance().Get(row.Peer);
            if (broker == null)
            {
                return;
            }

            // A missing broker returns early, before this call and the toast.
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
            // Transparent for both flows, whereas the file and audio rows give outbound rows a
            // colored fill.
            return Color.Transparent;
        }
    }
}
