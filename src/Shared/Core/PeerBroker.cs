/*
 * Keeps the in-memory peer list in step with peer-invitation records and drives a handshake.
 * InviteSyn sends our public key, the other side answers with InviteAck carrying its own key, and
 * Outvite ends the link. Init loads stored peers, signs in, then subscribes, so every added or
 * changed record runs through Process. Results reach the UI through the public Action fields, and
 * failures raise ErrorEvent with codes 5000 to 5006. One shared FireBase instance serves every
 * call.
 */
using System;
using System.Collections.Generic;
using Firebase.Database;
using Ghost.Droid.Core;
using Ghost.Shared.Util;


namespace Ghost.Shared.Core
{
  public class PeerBroker
  {
    /// <summary>
    /// SetEvent gets the whole list on Resume. InviteSynEvent gets the sender and its public key
    /// for an invite from an unlisted peer. InviteAckEvent gets a listed peer whose acceptance was
    /// stored.
    /// </summary>
    public Action<List<Peer>> SetEvent;
    public Action<string, string> InviteSynEvent;
    public Action<string> InviteAckEvent;

    /// <summary>
    /// Raised as peers enter, change in, or leave peerList.
    /// </summary>
    public Action<Peer> AddEvent;
    public Action<Peer> UpdateEvent;
    public Action<Peer> RemoveEvent;
    public Action<int> ErrorEvent;
    
    /// <summary>
    /// Error codes are this base plus an offset: +0 read cancelled, +1 peer not listed in
    /// RemoveToList, +2 Remove of an unlisted peer, +3 Outvite write failed, +4 InviteAck write
    /// failed, +5 InviteSyn write failed, +6 sign-in failed.
    /// </summary>
    private readonly int errorCodeBegin = 5000;
    private readonly FireBase fireBase;
    public PeerBroker(string user)
    {
      // SetPeer and WritePeer are separate calls on this shared instance, so each write targets
      // whichever peer was set most recently.
      fireBase = new FireBase(user);
    }

    private bool isInit = false;
    private readonly string title = "PeerBroker";
    private PeerList peerList = new PeerList();
    public PeerList GetList()
    {
      return this.peerList;
    }

    /// <summary>
    /// Runs once, or again after a failed sign-in, which raises an error. Local peers load first so
    /// that incoming records can be matched against known contacts.
    /// </summary>
    public void Init()
    {
      if (isInit)
      {
        return;
      }
      isInit = true;
      InitReadFromLocal();
      fireBase.Auth((authSuccess) =>
      {
        Logger.Info(title, "Auth : " + authSuccess.ToString());
        if (!authSuccess)
        {
          isInit = false;
          ErrorEvent?.Invoke(errorCodeBegin + 6);
          return;
        }
        // Added and changed records are both processed. Removals are only logged, since Process
        // itself asks for each record it reads to be deleted.
        fireBase.ReadPeer((snapshot) => {
          LogWrite("ReadInvite:Add", snapshot);
          Process(snapshot);
        }, (snapshot) => {
          LogWrite("ReadInvite:Change", snapshot);
          Process(snapshot);
        },  (snapshot) => {
          LogWrite("ReadInvite:Remove", snapshot);
        },  (cancelled) => {
          ErrorEvent?.Invoke(errorCodeBegin);
          Logger.Write("ReadPeer:Cancelled : " + cancelled.Code.ToString());
        });
      });
    }

    /// <summary>
    /// Handles one incoming invitation record by its action. An InviteSyn from a listed peer is
    /// answered automatically with InviteAck, using the stored profile; from an unlisted peer it
    /// raises InviteSynEvent so the UI can decide. An InviteAck from a listed peer stores its key
    /// and marks it Invite; from an unlisted one it is refused with Outvite. An Outvite sets that
    /// peer's state to Outvite.
    /// </summary>
    private void Process(DataSnapshot snapshot)
    {
      // The remote delete is requested before the validity check, so invalid records are deleted
      // too.
      RemovePeer(snapshot.Key);
      PeerWrapper peerWrapper = new PeerWrapper(snapshot);
      if (!peerWrapper.IsValid()) return;
      PeerActionType peerActionType = new PeerActionType(peerWrapper.Type());
      // The switch has no default, so any other action is ignored after the delete.
      switch (peerActionType.Action())
      {
        case PeerActionType.ActionEnum.InviteSyn:
          {
            string publicKey = peerWrapper.Contents();
            if (IsContain(peerWrapper.Peer()))
            {
              Peer peer = Find(peerWrapper.Peer());
              if (peer != null)
              {
                InviteAck(peerWrapper.Peer(), peer.Profile, publicKey);
              }
            }
            else
            {
              InviteSynEvent?.Invoke(peerWrapper.Peer(), publicKey);
            }
          }
          break;
        case PeerActionType.ActionEnum.InviteAck:
          {
            string publicKey = peerWrapper.Contents();
            if (IsContain(peerWrapper.Peer()))
            {
              UpdateInvite(peerWrapper.Peer(), publicKey);
              InviteAckEvent?.Invoke(peerWrapper.Peer());
            }
            else
            {
              Outvite(peerWrapper.Peer());
            }
          }
          break;
        case PeerActionType.ActionEnum.Outvite:
          // Goes through UpdateToList, so a peer missing from the list only has its stored record
          // updated, if one exists, and no event fires.
          UpdateToList(peerWrapper.Peer(), Peer.StateEnum.Outvite);
          break;
      }
    }

    public bool IsContain(string peer)
    {
      return peerList.Contains(peer);
    }

    /// <summary>
    /// Parses the snapshot separately, only for logging; an invalid record logs its key as an
    /// error.
    /// </summary>
    private void LogWrite(string header, DataSnapshot snapshot)
    {
      PeerWrapper peerWrapper = new PeerWrapper(snapshot);
      if (!peerWrapper.IsValid())
      {
        Logger.Error(title, header + " : Invalid Peer", snapshot.Key);
        return;
      }
      Logger.Info(title, header + " : " + peerWrapper.Peer());
    }

    private void RemovePeer(string peerKey)
    {
      fireBase.RemovePeer(peerKey, (removeSuccess) =>
      {
        Logger.Info(title, "RemovePeer : " + removeSuccess.ToString(), peerKey);
      });
    }

    /// <summary>
    /// Republishes the current list, so a listener attached after Init can catch up.
    /// </summary>
    public void Resume()
    {
      SetEvent?.Invoke(peerList.List());
    }

    /// <summary>
    /// Replaces the list contents with the stored peers; a null result leaves the list unchanged.
    /// </summary>
    public void InitReadFromLocal()
    {
      var peers = LocalBase.GetInstance().ReadAllPeer();
      if (peers == null)
      {
        return;
      }
      peerList.Set(peers);
    }

    /// <summary>
    /// Updates the stored copy of a peer that is not in the list; it does nothing when Peer.Read
    /// finds no record, and raises no event.
    /// </summary>
    private void UpdateToLocal(string peerID, string profile, Peer.FlowEnum flow, Peer.StateEnum state, string privateKey, string publicKey)
    {
      var peer = Peer.Read(peerID);
      if (peer == null) return;
      peer.Profile = profile;
      peer.Private = privateKey;
      peer.Public = publicKey;
      peer.State = state;
      peer.Flush();
    }

    private void UpdateToLocal(string peerID, Peer.StateEnum state)
    {
      var peer = Peer.Read(peerID);
      if (peer == null) return;
      peer.State = state;
      peer.Flush();
    }

    /// <summary>
    /// Three cases: an unlisted peer updates only storage; the Remove state goes through
    /// RemoveToList; otherwise the state is set, flushed and announced through UpdateEvent.
    /// </summary>
    private void UpdateToList(string peerID, Peer.StateEnum state)
    {
      if (!peerList.Contains(peerID))
      {
        UpdateToLocal(peerID, state);
        return;
      }
      Peer peer = peerList.Find(peerID);
      if (state == Peer.StateEnum.Remove)
      {

        RemoveToList(peer);
        return;
      }
      peer.State = state;
      peer.Flush();
      UpdateEvent?.Invoke(peer);
    }

    private void UpdateToList(string peerID, string profile, Peer.FlowEnum flow, Peer.StateEnum state, string privateKey, string publicKey)
    {
      if (!peerList.Contains(peerID))
      {
        UpdateToLocal(peerID, profile, flow, state, privateKey, publicKey);
        return;
      }
      Peer peer = peerList.Find(peerID);
      if (state == Peer.StateEnum.Remove)
      {

        RemoveToList(peer);
        return;
      }
      peer.Profile = profile;
      peer.Flow = flow;
      peer.State = state;
      peer.Private = privateKey;
      peer.Public = publicKey;
      peer.Flush();
      UpdateEvent?.Invoke(peer);
    }

    /// <summary>
    /// A peer already in the list is updated through UpdateToList rather than added twice. A new
    /// peer is stamped with the current time and announced through AddEvent.
    /// </summary>
    private void AddToList(string peerID, string profile, Peer.FlowEnum flow, Peer.StateEnum state, string privateKey, string publicKey = null)
    {
      if (peerList.Contains(peerID))
      {
        UpdateToList(peerID, profile, flow, state, privateKey, publicKey);
        return;
      }
      Peer peer = Peer.Create(peerID, profile, TimeStamp.GetInstance().Current(), flow, state, privateKey, publicKey);
      peerList.Add(peer);
      AddEvent?.Invoke(peer);
    }

    private void RemoveToList(Peer peer)
    {
      // The Remove state is flushed before the membership check, so the stored record changes even
      // when the peer is not listed and error 5001 is raised.
      peer.State = Peer.StateEnum.Remove;
      peer.Flush();
      if (!peerList.Contains(peer))
      {
        ErrorEvent?.Invoke(errorCodeBegin + 1);
        return;
      }
      peerList.Remove(peer);
      RemoveEvent?.Invoke(peer);
    }

    /// <summary>
    /// A connected peer (Invite) is outvited remotely first, while a pending one (Outvite) is
    /// dropped only locally; other states do nothing.
    /// </summary>
    public void Remove(Peer peer)
    {
      if (!peerList.Contains(peer))
      {
        ErrorEvent?.Invoke(errorCodeBegin + 2);
        return;
      }
      if (peer.State == Peer.StateEnum.Invite)
      {
        Outvite(peer);
      }
      else if (peer.State == Peer.StateEnum.Outvite)
      {
        RemoveToList(peer);
      }
    }

    /// <summary>
    /// Unknown ids are ignored silently, whereas Remove(Peer) raises 5002 for an unlisted peer.
    /// </summary>
    public void Remove(string peer)
    {
      Peer peerData = Find(peer);
      if (peerData == null) return;
      Remove(peerData);
    }

    /// <summary>
    /// Changes only the local profile name; nothing is written remotely. Unknown ids are ignored.
    /// </summary>
    public void Modify(string peer, string profile)
    {
      Peer peerData = Find(peer);
      if (peerData == null) return;
      peerData.Profile = profile;
      peerData.Flush();
      UpdateEvent?.Invoke(peerData);
    }

    /// <summary>
    /// Runs for an InviteAck from a listed peer: it stores the peer's public key and moves it to
    /// the Invite state.
    /// </summary>
    private void UpdateInvite(string peer, string publicKey)
    {
      Peer peerData = Find(peer);
      if (peer == null) return;
      peerData.State = Peer.StateEnum.Invite;
      peerData.Public = publicKey;
      peerData.Flush();
      UpdateEvent?.Invoke(peerData);
    }

    public Peer Find(string peer)
    {
      return peerList.Find(peer);
    }

    /// <summary>
    /// Writes an Outvite record with empty contents. The peer leaves the list only after the write
    /// succeeds; a failed write raises 5003 and the peer stays.
    /// </summary>
    private void Outvite(string peer)
    {
      fireBase.SetPeer(peer);
      fireBase.WritePeer(PeerActionType.ActionEnum.Outvite.ToString(), string.Empty, (success) =>
      {
        if (!success)
        {
          ErrorEvent?.Invoke(errorCodeBegin + 3);
          return;
        }
        Peer peerData = Find(peer);
        if (peerData != null)
        {
          RemoveToList(peerData);
        }
        Logger.Info(title, "WritePeer : " + PeerActionType.ActionEnum.Outvite.ToString() + ", " + success.ToString(), peer);
      });
    }

    public void Outvite(Peer peer)
    {
      Outvite(peer.PeerID);
    }


    /// <summary>
    /// Answers an invite with a fresh RSA key pair. The public key goes out in the InviteAck
    /// record. On success the peer is stored as InBound and Invite, with our private key from the
    /// same generator and the peer's public key from its InviteSyn.
    /// </summary>
    public void InviteAck(string peer, string profile, string peerPublicKey)
    {
      RSAKeyGenerator keyGenerator = new RSAKeyGenerator();
      string publicKey = keyGenerator.GetPublicKey();
      fireBase.SetPeer(peer);
      fireBase.WritePeer(PeerActionType.ActionEnum.InviteAck.ToString(), publicKey, (success) =>
      {
        if (success)
        {
          AddToList(peer, profile, Peer.FlowEnum.InBound, Peer.StateEnum.Invite, keyGenerator.GetPrivateKey(), peerPublicKey);
        }
        else
        {
          ErrorEvent?.Invoke(errorCodeBegin + 4);
        }
        Logger.Info(title, "WritePeer : " + PeerActionType.ActionEnum.InviteAck.ToString() + ", " + success.ToString(), peer);
      });
    }

    /// <summary>
    /// Starts an invite with a fresh key pair. On success the peer is stored as OutBound and
    /// Outvite, holding only our private key. Its public key arrives later in an InviteAck, which
    /// UpdateInvite stores.
    /// </summary>
    public void InviteSyn(string peer, string profile)
    {
      RSAKeyGenerator keyGenerator = new RSAKeyGenerator();
      string publicKey = keyGenerator.GetPublicKey();
      fireBase.SetPeer(peer);
      fireBase.WritePeer(PeerActionType.ActionEnum.InviteSyn.ToString(), publicKey, (success) =>
      {
        if (success)
        {
          AddToList(peer, profile, Peer.FlowEnum.OutBound, Peer.StateEnum.Outvite, keyGenerator.GetPrivateKey(), null);
        }
        else
        {
          ErrorEvent?.Invoke(errorCodeBegin + 5);
        }
        Logger.Info(title, "WritePeer : " + PeerActionType.ActionEnum.InviteSyn.ToString() + ", " + success.ToString(), peer);
      });
    }
  }
}
