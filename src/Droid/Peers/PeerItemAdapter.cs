/*
 * Feeds a RecyclerView with peer rows, each drawn by a PeerItemView inside a PeerItemViewHolder.
 * The adapter keeps its own list of PeerItemWrapper objects. Set replaces it wholesale, Add
 * inserts by timestamp and Remove deletes by PeerID, each followed by the matching RecyclerView
 * notification so positions stay in step. Update and UpdateTimer only notify. Binding reads the
 * wrapper at the holder's current adapter position and passes its peer, with an optional payload
 * for partial refreshes, to the view.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Ghost.Droid.Private;
using Ghost.Shared.Core;
using Ghost.Shared.Util;

namespace Ghost.Droid.Peers
{
    public class PeerItemAdapter : RecyclerView.Adapter
    {
        private readonly Context context;
        private List<PeerItemWrapper> list = new List<PeerItemWrapper>();

        public PeerItemAdapter (Context context)
        {
            this.context = context;
        }

        public override int ItemCount => list.Count;

        public void Set (List<Peer> peerList)
        {
            list.Clear ();
            foreach (var peer in peerList)
                list.Add (new PeerItemWrapper (peer));
            NotifyDataSetChanged ();
        }

        /// <summary>
        /// The new peer goes before the first entry with an older timestamp, which keeps a
        /// newest-first list in order; equal timestamps go after existing ones. For example, with
        /// [30, 20, 10] a new 20 lands at position 2.
        /// </summary>
        public void Add (Peer peer)
        {
            var position = 0;
            foreach (var item in list)
            {
                if (item.GetPeer ().Timestamp < peer.Timestamp)
                    break;
                position++;
            }
            list.Insert (position, new PeerItemWrapper (peer));
            NotifyItemInserted (position);
        }

        /// <summary>
        /// A payload marks a partial rebind so only the new-message count of each row refreshes.
        /// </summary>
        public void UpdateTimer ()
        {
            var position = 0;
            foreach (var item in list)
            {
                if (item.IsPeer ())
                {
                    NotifyItemChanged (position, new RepeatTrigger ());
                }
                position++;
            }
        }

        /// <summary>
        /// The list entry is not replaced. The row at the matching PeerID is rebound from the Peer
        /// already held there, and an unknown peer changes nothing.
        /// </summary>
        public void Update (Peer peer)
        {
            var position = 0;
            var found = false;
            foreach (var item in list)
            {
                if (item.GetPeer().PeerID == peer.PeerID)
                {
                    found = true;
                    break;
                }
                position++;
            }

            if (found)
                NotifyItemChanged (position);
        }

        /// <summary>
        /// Matches by PeerID and removes only the first match, notifying its position; an unknown
        /// peer leaves the list unchanged.
        /// </summary>
        public void Remove (Peer peer)
        {
            var position = 0;
            var found = false;
            foreach (var item in list)
            {
                if (item.GetPeer ().PeerID == peer.PeerID)
                {
                    found = true;
                    break;
                }
                position++;
            }

            if (found)
            {
                list.RemoveAt (position);
                NotifyItemRemoved (position);
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder (ViewGroup parent, int viewType)
        {
            return new PeerItemViewHolder (new PeerItemView (context));
        }

        /// <summary>
        /// Holders of another type, and holders without a current adapter position, are skipped.
        /// The position comes from the holder rather than the bind argument.
        /// </summary>
        private void BindViewHoder(RecyclerView.ViewHolder holder, Java.Lang.Object payload)
        {
            if (!(holder is PeerItemViewHolder casted))
                return;
            if (holder.AdapterPosition == RecyclerView.NoPosition)
                return;
            var item = list[holder.AdapterPosition];
            if (item.IsPeer())
                casted.Update(item.GetPeer(), payload);
        }

        /// <summary>
        /// Only the first payload is forwarded. An empty payload list means a full rebind, passed
        /// on as a null payload.
        /// </summary>
        public override void OnBindViewHolder (RecyclerView.ViewHolder holder, int position, IList<Java.Lang.Object> payloads)
        {
            if (payloads.Count > 0)
            {
                BindViewHoder(holder, payloads[0]);
                return;
            }
            BindViewHoder(holder, null);
        }

        public override void OnBindViewHolder (RecyclerView.ViewHolder holder, int position)
        {
            BindViewHoder(holder, null);
        }
    }

    public class PeerItemViewHolder : RecyclerView.ViewHolder
    {
        public PeerItemViewHolder (View itemView) : base (itemView)
        {
        }

        /// <summary>
        /// When the item view is not a PeerItemView, the mismatch is logged and the update is
        /// skipped.
        /// </summary>
        public void Update (Peer peer, Java.Lang.Object payload)
        {
            if (!(ItemView is PeerItemView castedView))
            {
                Logger.Write ("<Error> [Update Peer failed]");
                return;
            }
            castedView.Update (peer, payload);
        }
    }
}
