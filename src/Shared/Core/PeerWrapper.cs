/*
 * Reads one peer-invitation record from a database snapshot. The four strings come from its user,
 * type, contents and timestamp children. A missing child or value leaves that field null. Callers
 * check IsValid before using the getters, and IsValid logs which fields were absent.
 */
using System;
using Ghost.Shared.Util;

namespace Ghost.Shared.Core
{
  public class PeerWrapper
  {
    private readonly string peer;
    private readonly string type;
    private readonly string contents;
    private readonly string timestamp;

    private readonly string title = "PeerWrapper";
    public PeerWrapper(Firebase.Database.DataSnapshot snapshot)
    {
      peer = snapshot.Child("user")?.GetValue(true)?.ToString();
      type = snapshot.Child("type")?.GetValue(true)?.ToString();
      contents = snapshot.Child("contents")?.GetValue(true)?.ToString();
      timestamp = snapshot.Child("timestamp")?.GetValue(true)?.ToString();
    }

    /// <summary>
    /// A record is valid only when all four fields are non-null; an empty string counts as present.
    /// </summary>
    public bool IsValid()
    {
      if (peer != null && type != null && contents != null && timestamp != null)
      {
        return true;
      }
      // The diagnostic joins each value, or its "(null)" marker, with no separators; for example,
      // peer "p1" with no type gives "p1type(null)" followed by the rest.
      string fail = string.Empty;
      fail += peer == null ? "peer(null)" : peer;
      fail += type == null ? "type(null)" : type;
      fail += contents == null ? "contents(null)" : contents;
      fail += timestamp == null ? "timestamp(null)" : timestamp;
      Logger.Error(title, "Invalid Keys : " + peer, fail);
      return false;
    }

    public string Peer()
    {
      return peer;
    }

    public string TimeStamp()
    {
      return timestamp;
    }

    public string Contents()
    {
      return contents;
    }

    public string Type()
    {
      return type;
    }
  }
}
