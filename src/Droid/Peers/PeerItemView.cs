/*
 * Builds one friend row from three single-line texts stacked vertically and fills them from a Peer
 * on each bind. The Peer kept from the last bind is what a tap or long tap hands to the hosting
 * PeersActivity. A partial bind refreshes only the state line, which reads the friend's received
 * count through RowBrokerManager.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Ghost.Droid.Private;
using Ghost.Droid.Util;
using Ghost.Shared.Core;

namespace Ghost.Droid.Peers
{
    /// <summary>
    /// One friend in the list: profile, ID, and either the pending invitation or the number of
    /// new messages from that friend. Taps go to PeersActivity.
    /// </summary>
    public class PeerItemView : LinearLayout
    {
        private TextView profileView;
        private TextView peerView;
        private TextView stateView;
        private Peer peer;

        public PeerItemView(Context context) : base(context)
        {
            InitView();
        }

        private void InitView()
        {
            Orientation = Orientation.Vertical;
            int padding = PXConvertor.GetInstance().ToPX(12);
            SetPadding(padding, padding, padding, padding);
            SetBackgroundColor(Color.White);
            // The 1-unit bottom margin under each white row lets the list's grey background show
            // through as a divider between friends.
            LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
            {
                BottomMargin = PXConvertor.GetInstance().ToPX(1),
            };

            profileView = CreateText(22, new Color(51, 51, 51));
            peerView = CreateText(16, new Color(153, 153, 153));
            stateView = CreateText(14, new Color(220, 79, 2));
            AddView(profileView);
            AddView(peerView);
            AddView(stateView);

            // Taps that arrive before the first bind, while peer is still null, are ignored. If
            // the view is hosted by anything other than PeersActivity, the cast yields null and
            // the tap does nothing.
            Click += (sender, e) => {
                if (peer != null)
                {
                    (Context as PeersActivity)?.OpenPrivate(peer.PeerID);
                }
            };
            LongClick += (sender, e) => {
                if (peer != null)
                {
                    (Context as PeersActivity)?.SelectPeer(peer);
                }
            };
        }

        private TextView CreateText(int size, Color color)
        {
            var view = new TextView(Context);
            view.SetTextSize(ComplexUnitType.Sp, size);
            view.SetTextColor(color);
            view.SetSingleLine();
            return view;
        }

        /// <summary>
        /// A RepeatTrigger payload refreshes only the count of new messages.
        /// </summary>
        public void Update(Peer peer, Java.Lang.Object payload)
        {
            this.peer = peer;

            // Any other payload, including null for a full bind, also rewrites the name and ID
            // lines.
            if (!(payload is RepeatTrigger))
            {
                profileView.Text = peer.Profile;
                peerView.Text = peer.PeerID;
            }

            UpdateState();
        }

        private void UpdateState()
        {
            if (peer.State != Peer.StateEnum.Invite)
            {
                stateView.Text = "Pending";
                return;
            }

            RowBroker broker = RowBrokerManager.GetInstance().Get(peer.PeerID);
            // A friend with no row broker counts as 0. Otherwise the count is the size of the
            // broker's completed inbound list, so three such rows show New messages : 3.
            int count = broker == null ? 0 : broker.GetInBoundCompleted().Count;
            stateView.Text = "New messages : " + count;
        }
    }
}
