/*
 * Shows a text message inside the base conversation item and adds its actions. A tap resends a
 * resumable row, and a long tap opens a tooltip menu whose choice copies, resumes, cancels or
 * removes the row. Each action looks up the friend's RowBroker again and does nothing if none
 * exists. The row acted on is the one from the last bind, which the base class holds.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Ghost.Droid.Dialog;
using Ghost.Droid.Util;
using Ghost.Shared.Core;

namespace Ghost.Droid.Private
{
    /// <summary>
    /// Conversation item for a text message.
    /// </summary>
    public class RowItemTextView : RowItemView
    {
        /// <summary>
        /// This field is set in CreateContentView, which the base constructor calls, so it exists
        /// before any Update.
        /// </summary>
        private TextView textView;

        public RowItemTextView(Context context, Row.FlowEnum flow) : base(context, flow)
        {
        }

        protected override View CreateContentView()
        {
            textView = new TextView(Context);
            int padding = PXConvertor.GetInstance().ToPX(8);
            textView.SetPadding(padding, padding, padding, padding);
            // Long texts wrap at the width from RowItemViewLength.HighWidth.
            textView.SetMaxWidth(RowItemViewLength.HighWidth());
            textView.SetTextSize(ComplexUnitType.Sp, 17);
            textView.SetTextColor(new Color(51, 51, 51));
            textView.Click += ClickEvent;
            textView.LongClick += LongClickEvent;

            return textView;
        }

        public override void Update(Row row, Java.Lang.Object payload, bool DateVisible)
        {
            // Time, state and timer are refreshed even for a partial bind; only the text itself is
            // skipped.
            UpdateStatus(row, payload, DateVisible);

            if (payload is RepeatTrigger)
            {
                return;
            }

            textView.Text = row.Contents;
        }

        private void LongClickEvent(object sender, System.EventArgs e)
        {
            // The row is null before the first bind, and then the long tap is ignored.
            Row row = GetCurrentRow();
            if (row == null)
            {
                return;
            }

            // The chosen action works on the row captured at long-tap time, even if the view is
            // rebound while the menu is open.
            TooltipMenu.Tooltip tooltip = new TooltipMenu.Tooltip(Context, this, row, (selectType) => {
                if (selectType == TooltipMenu.Tooltip.SelectType.Copy)
                {
                    Copy(row);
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

        private void Copy(Row row)
        {
            var clipboard = (ClipboardManager)Context.GetSystemService(Context.ClipboardService);
            // The clipboard gets the raw Contents under the label text.
            clipboard.PrimaryClip = ClipData.NewPlainText("text", row.Contents);

            Toast.MakeText(Context, "Copy", ToastLength.Short).Show();
        }

        private void Remove(Row row)
        {
            RowBroker broker = RowBrokerManager.GetInstance().Get(row.Peer);
            if (broker == null)
            {
                return;
            }

            // The first callback calls Remove, the second calls Alone with the row key, and the
            // third does both, Alone first.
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

        private void Cancel(Row row)
        {
            RowBroker broker = RowBrokerManager.GetInstance().Get(row.Peer);
            if (broker == null)
            {
                return;
            }

            // The toast is shown after the broker call and does not report whether the cancel took
            // effect.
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

        /// <summary>
        /// A tap resends a text that failed or was paused; otherwise it does nothing.
        /// </summary>
        private void ClickEvent(object sender, System.EventArgs e)
        {
            Row row = GetCurrentRow();
            if (row == null)
            {
                return;
            }

            // Only rows whose IsResumeable returns true react; a tap on any other row has no
            // effect.
            if (row.IsResumeable())
            {
                Resume(row);
            }
        }

        protected override Color CreateBackgroundColor()
        {
            // Outbound messages use the same yellow as the ID in ShareDialog; received messages
            // stay white.
            if (GetFlow() == Row.FlowEnum.OutBound)
            {
                return new Color(252, 192, 11);
            }

            return Color.White;
        }
    }
}
