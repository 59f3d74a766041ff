/*
 * Same sign-in-then-write sequence for the user's UID. successEvent gets false if sign-in fails,
 * otherwise the WriteUID result, which is logged first.
 */
using System;
using Ghost.Droid.Core;
using Ghost.Shared.Util;

namespace Ghost.Shared.Core
{
  public class UidBroker
  {
    private readonly string title = "UidBroker";
    public void Write(string user, Action<bool> successEvent)
    {
      FireBase fireBase = new FireBase(user);
      fireBase.Auth((authSuccess) =>
      {
        if (!authSuccess)
        {
          successEvent?.Invoke(false);
          return;
        }
        fireBase.WriteUID((uidSuccess) =>
        {
          Logger.Info(title, "UidWrite : " + uidSuccess.ToString());
          successEvent?.Invoke(uidSuccess);
        });
      });
    }
  }
}
