/*
 * Process-wide registry of RowBroker objects, at most one per peer id, each built for the user set
 * by Init. Create returns the existing broker for a peer or registers a new one. It also
 * subscribes AddEvent so inbound rows can raise notifications. Destroy unsubscribes, destroys and
 * drops a broker. Every public call returns null or does nothing until a user is set.
 */
using System.Collections.Generic;

namespace Ghost.Shared.Core
{
  public class RowBrokerManager
  {
    static RowBrokerManager instance;
    public static RowBrokerManager GetInstance()
    {
      if (instance == null)
      {
        instance = new RowBrokerManager();
      }
      return instance;
    }

    private string user;
    public void Init(string user)
    {
      this.user = user;
    }

    private readonly List<RowBroker> list = new List<RowBroker>();

    private RowBrokerManager()
    {
    }

    /// <summary>
    /// Finds the broker by counting its index and removes it after the loop, because removing
    /// inside the foreach would break the enumeration. An unknown peer is ignored.
    /// </summary>
    public void Destroy(string peer)
    {
      if (user == null) return;
      int index = 0;
      bool has = false;
      foreach (var broker in list)
      {
        if (broker.PeerID() == peer)
        {
          broker.AddEvent -= AddEvent;
          broker.Destroy();
          has = true;
          break;
        }
        index++;
      }
      if (has)
      {
        list.RemoveAt(index);
      }
    }

    /// <summary>
    /// Existing brokers are matched by PeerID, so a second call for the same peer returns the first
    /// broker and adds no second handler.
    /// </summary>
    public RowBroker Create(Peer peer)
    {
      if (user == null) return null;
      foreach (var broker in list)
      {
        if (broker.PeerID() == peer.PeerID)
        {
          return broker;
        }
      }
      RowBroker rowBroker = new RowBroker(user, peer);
      list.Add(rowBroker);
      rowBroker.AddEvent += AddEvent;
      return rowBroker;
    }

    /// <summary>
    /// Notifies only for inbound rows, only while the app is in the background, and only when
    /// IsLongTime agrees for that peer. It then records the current time, so further rows from the
    /// same peer stay silent until IsLongTime agrees again.
    /// </summary>
    private void AddEvent(Row row)
    {
      if (row.Flow == Row.FlowEnum.OutBound) return;
      if (!Droid.App.GetInstance().IsBackground()) return;
      if (!Droid.Util.LastNotificationTimeSaver.GetInstance().IsLongTime(row.Peer)) return;
      var ctx = Droid.App.GetInstance().ApplicationContext;
      Droid.Util.NotificationGenerator.GetInstance().Gererate(ctx, "New message arrived", "message from " + row.Peer, row.Format.ToString(), row.Peer, null);
      Droid.Util.LastNotificationTimeSaver.GetInstance().SetNow(row.Peer);

    }

    /// <summary>
    /// Lookup only: an unknown peer gives null, and nothing is created.
    /// </summary>
    public RowBroker Get(string peer)
    {
      if (user == null) return null;
      foreach (var broker in list)
      {
        if (broker.PeerID() == peer)
        {
          return broker;
        }
      }
      return null;
    }
  }
}
