/*
 * Keeps peers in memory and parses peer action strings. PeerList keeps Peers ordered newest
 * Timestamp first as they are added. It finds or removes them by database ID when they have one
 * and by PeerID otherwise. PeerActionType matches a received type string against the enum member
 * names to get the action, the Peer state it implies and the reply string.
 */
using System;
using Ghost.Shared.Util;
using System.Collections.Generic;
using Ghost.Shared.Core;
using System.Collections;

namespace Ghost.Shared.Core
{

    public class PeerList : IEnumerable
    {
        /// <summary>
        /// Starts empty; Set stores the caller's list object itself, so later changes made through
        /// either reference are shared.
        /// </summary>
        private List<Peer> list = new List<Peer>();

        public void Set(List<Peer> list)
        {
            this.list = list;
        }

        /// <summary>
        /// Returns a new list in the opposite order; the stored list is left as it is.
        /// </summary>
        public List<Peer> Reverse()
        {
            List<Peer> reverse = new List<Peer>();
            foreach (Peer peer in list)
            {
                reverse.Insert(0, peer);
            }

            return reverse;
        }

        /// <summary>
        /// Returns the stored list itself, not a copy.
        /// </summary>
        public List<Peer> List()
        {
            return list;
        }

        /// <summary>
        /// Inserts before the first peer with an older Timestamp, which keeps newest first and
        /// places equal timestamps after the existing ones. For example, timestamps [30,20,10] plus
        /// a new 20 give [30,20,new 20,10].
        /// </summary>
        public void Add(Peer peer)
        {
            int index = 0;
            foreach(Peer item in list)
            {
                if (item.Timestamp < peer.Timestamp)
                {
                    break;
                }
                index++;
            }
            list.Insert(index, peer);
        }

        /// <summary>
        /// Uses ID when the peer has been stored (not -1), otherwise PeerID; only the first match
        /// is removed.
        /// </summary>
        public bool Remove(Peer peer)
        {
            if (peer.ID != -1)
            {
                return Remove(peer.ID);
            }

            return Remove(peer.PeerID);
        }

        public bool Remove(int ID)
        {
            int index = 0;

            bool noitem = true;

            foreach(Peer peer in list)
            {
                if (peer.ID == ID)
                {
                    noitem = false;
                    break;
                }
                index++;
            }

            if(noitem == false)
            {
                list.RemoveAt(index);
                return true;
            }

            return false;
        }

        public bool Remove(string peerID)
        {
            int index = 0;

            bool noitem = true;

            foreach (Peer peer in list)
            {
                if (peer.PeerID == peerID)
                {
                    noitem = false;
                    break;
                }
                index++;
            }

            if (noitem == false)
            {
                list.RemoveAt(index);
                return true;
            }

            return false;
        }

        public Peer Find(string peerID)
        {
            foreach (Peer peer in list)
            {
                if (peer.PeerID == peerID)
                {
                    return peer;
                }
            }

            return null;
        }

        public bool Contains(string peerID)
        {
            foreach (Peer peer in list)
            {
                if (peer.PeerID == peerID)
                {
                    return true;
                }
            }

            return false;
        }

        public bool Contains(int ID)
        {
            foreach (Peer peer in list)
            {
                if (peer.ID == ID)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same ID-or-PeerID choice as Remove(Peer).
        /// </summary>
        public bool Contains(Peer peer)
        {
            if (peer.ID != -1)
            {
                return Contains(peer.ID);
            }

            return Contains(peer.PeerID);
        }

        /// <summary>
        /// Yields straight from the stored list, so adding or removing during enumeration makes
        /// List throw InvalidOperationException.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            foreach(Peer peer in list)
            {
                yield return peer;
            }
        }
    }

    public class PeerActionType
    {
        private readonly string type;

        public PeerActionType(string type)
        {
            this.type = type;
        }

        public enum ActionEnum
        {
            Outvite = 0,
            InviteSyn = 1,
            InviteAck = 2,
        };

        /// <summary>
        /// Compares against enum names, so "InviteSyn" gives InviteSyn; any unknown string,
        /// including null, gives Outvite.
        /// </summary>
        public ActionEnum Action()
        {
            if (type == ActionEnum.Outvite.ToString())
            {
                return ActionEnum.Outvite;
            }
            else if (type == ActionEnum.InviteSyn.ToString())
            {
                return ActionEnum.InviteSyn;
            }
            else if (type == ActionEnum.InviteAck.ToString())
            {
                return ActionEnum.InviteAck;
            }

            return ActionEnum.Outvite;
        }

        /// <summary>
        /// InviteSyn and InviteAck both put the peer in Invite; any other string gives Outvite.
        /// </summary>
        public Peer.StateEnum State()
        {
            if (type == ActionEnum.Outvite.ToString())
            {
                return Peer.StateEnum.Outvite;
            }
            else if (type == ActionEnum.InviteSyn.ToString())
            {
                return Peer.StateEnum.Invite;
            }
            else if (type == ActionEnum.InviteAck.ToString())
            {
                return Peer.StateEnum.Invite;
            }

            return Peer.StateEnum.Outvite;
        }

        /// <summary>
        /// Only InviteSyn produces a reply, the string "InviteAck"; every other type returns null.
        /// </summary>
        public string Ack()
        {
            if (type == ActionEnum.InviteSyn.ToString())
            {
                return ActionEnum.InviteAck.ToString();
            }

            return null;
        }

        public string ToTypeString()
        {
            return type;
        }
    }
}
