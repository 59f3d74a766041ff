/*
 * Wraps a Peer as a RecyclerView row item. IsPeer only tests for a null peer, and GetItemType
 * always returns Peer, the enum's one value.
 */
using Ghost.Shared.Core;

namespace Ghost.Droid.Peers
{
    public class PeerItemWrapper
    {
        public enum ItemType
        {
            Peer
        }

        private readonly Peer peer;

        public PeerItemWrapper (Peer peer)
        {
            this.peer = peer;
        }

        public bool IsPeer ()
        {
            return peer != null;
        }

        public Peer GetPeer ()
        {
            return peer;
        }

        public ItemType GetItemType()
        {
            return ItemType.Peer;
        }
    }
}
