using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Ghost.Droid.Util;
using Ghost.Shared.Core;
using Ghost.Shared.Util;

namespace Ghost.Droid.Private
{
    /// <summary>
    /// Base of the conversation items: the content from CreateContentView on the colour from
    /// CreateBackgroundColor, inbound rows on the left and outbound rows on the right, with the
    /// time, the outbound state and the auto-remove time left beside it.
    /// </summary>
    public abstract class RowItemView : LinearLayout
    {
        private readonly Row.FlowEnum flow;
        private Row currentRow;
        private TextView stateView;
        private TextView timerView;
        private TextView timeView;

        /// <summary>
        /// CreateContentView is called here, before the subclass constructor body runs, so the
        /// subclass can use the fields it sets there right after base().
        /// </summary>
        public RowItemView(Context context, Row.FlowEnum flow) : base(context)
        {
            this.flow = flow;
            InitView();
        }

        private void InitView()
        {
            Orientation = Orientation.Horizontal;
            SetGravity(flow == Row.FlowEnum.OutBound ? GravityFlags.Right | GravityFlags.Bottom : GravityFlags.Left | GravityFlags.Bottom);
            LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
            {
                LeftMargin = PXConvertor.GetInstance().ToPX(12),
                RightMargin = PXConvertor.GetInstance().ToPX(12),
                TopMargin = PXConvertor.GetInstance().ToPX(2),
                BottomMargin = PXConvertor.GetInstance().ToPX(2),
            };

            View content = CreateContentView();
            content.SetBackgroundColor(CreateBackgroundColor());

            if (flow == Row.FlowEnum.OutBound)
            {
                AddView(CreateInfo());
                AddView(content);
            }
            else
            {
                AddView(content);
                AddView(CreateInfo());
            }
        }

        private LinearLayout CreateInfo()
        {
            var layout = new LinearLayout(Context)
            {
                Orientation = Orientation.Vertical
            };
            int padding = PXConvertor.GetInstance().ToPX(6);
            layout.SetPadding(padding, 0, padding, 0);
            layout.SetGravity(flow == Row.FlowEnum.OutBound ? GravityFlags.Right : GravityFlags.Left);
            layout.LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            {
                Gravity = GravityFlags.Bottom
            };

            stateView = CreateInfoText();
            timerView = CreateInfoText();
            timeView = CreateInfoText();
            layout.AddView(stateView);
            layout.AddView(timerView);
            layout.AddView(timeView);
            return layout;
        }

        private TextView CreateInfoText()
        {
            var view = new TextView(Context);
            view.SetTextSize(ComplexUnitType.Sp, 11);
            view.SetTextColor(new Color(153, 153, 153));
            view.Visibility = ViewStates.Gone;
            return view;
        }

        protected abstract View CreateContentView();

        protected abstract Color CreateBackgroundColor();

        public abstract void Update(Row row, Java.Lang.Object payload, bool dateVisible);

        /// <summary>
        /// Refreshes the parts every item shares. A RepeatTrigger payload only moves the
        /// auto-remove time on; a full bind (no payload) of a received, completed row also tells
        /// the friend it was seen.
        /// </summary>
        protected void UpdateStatus(Row row, Java.Lang.Object payload, bool dateVisible)
        {
            currentRow = row;

            timeView.Text = Date.ToLocal(row.Timestamp).ToString("HH:mm");
            timeView.Visibility = dateVisible ? ViewStates.Visible : ViewStates.Gone;

            stateView.Text = row.State.ToString();
            stateView.Visibility = flow == Row.FlowEnum.OutBound ? ViewStates.Visible : ViewStates.Gone;

            UpdateTimer(row);

            if (payload == null)
            {
                Seen(row);
            }
        }

        /// <summary>
        /// Shows what is left of the 24 hours after which RowBroker.RemoveExpired removes the row.
        /// </summary>
        private void UpdateTimer(Row row)
        {
            if (row.State < Row.StateEnum.Alone || row.Pin || !new RemoverSaver(Context, row.Peer).GetValue())
            {
                timerView.Visibility = ViewStates.Gone;
                return;
            }

            long left = 86400000 - (TimeStamp.GetInstance().Current() - row.StartedTime);
            timerView.Text = TimeSpan.FromMilliseconds(Math.Max(left, 0)).ToString(@"hh\:mm") + " left";
            timerView.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// The row is marked Seen here too: a received row that is still Completed counts as new,
        /// and only a Seen one may be removed by the friend (AloneSyn).
        /// </summary>
        private void Seen(Row row)
        {
            if (row.Flow != Row.FlowEnum.InBound || row.State != Row.StateEnum.Completed)
            {
                return;
            }

            RowBroker broker = RowBrokerManager.GetInstance().Get(row.Peer);
            if (broker == null || !broker.Writable())
            {
                return;
            }

            broker.Seen(row.RowKey);
            row.State = Row.StateEnum.Seen;
            row.Flush();
        }

        protected Row GetCurrentRow()
        {
            return currentRow;
        }

        protected Row.FlowEnum GetFlow()
        {
            return flow;
        }
    }
}
