/*
 * Process-wide holder of a single PeerBroker for the user given to Init. Create builds the broker
 * lazily and hooks its invite events to system notifications, which appear only while the app is
 * in the background. Get returns the broker without creating one. Create and Get return null until
 * Init has set a user.
 */
using System.Collections.Generic;

namespace Ghost.Shared.Core
{
  public class PeerBrokerManager
  {
    static PeerBrokerManager instance;
    public static PeerBrokerManager GetInstance()
    {
      if (instance == null)
      {
        instance = new PeerBrokerManager();  
      }
      return instance;
    }

    private string user;
    /// <summary>
    /// Must be called before Create; it only records the user and does not affect a broker that
    /// already exists.
    /// </summary>
    public void Init(string user)
    {
      this.user = user;
    }

    private PeerBroker broker;

    public void Remove(string peer)
    {
      if (user == null) return;
      if (broker == null)
      {
        return;
      }
      broker.Remove(peer);
    }

    public void Remove(Peer peer)
    {
      if (broker == null)
      {
        return;
      }
      broker.Remove(peer);
    }

    /// <summary>
    /// Once the broker exists, later calls return it unchanged, whatever user Init has since set.
    /// </summary>
    public PeerBroker Create()
    {
      if (user == null) return null;
      if (broker == null)
      {
        broker = new PeerBroker(user);
        broker.InviteSynEvent += InviteSynEvent;
        broker.InviteAckEvent += InviteAckEvent;
      }
      return broker;
    }

    /// <summary>
    /// The peer id and its public key are handed to the notification with its tag, so the invite's
    /// details travel with it.
    /// </summary>
    private void InviteSynEvent(string peerID, string publicKey)
    {
      if (!Droid.App.GetInstance().IsBackground()) return;
      var ctx = Droid.App.GetInstance().ApplicationContext;
      Droid.Util.NotificationGenerator.GetInstance().Gererate(ctx, "Invitation", "Received invite from " + peerID, "InviteSynBackground", peerID, publicKey);
    }

    private void InviteAckEvent(string peerID)
    {
      if (!Droid.App.GetInstance().IsBackground()) return;
      var ctx = Droid.App.GetInstance().ApplicationContext;
      Droid.Util.NotificationGenerator.GetInstance().Gererate(ctx, "Invitation", peerID + " accepted the invitation", "InviteAckBackground", peerID, null);

    }

    public PeerBroker Get()
    {
      if (user == null) return null;
      return broker;
    }
  }
}
