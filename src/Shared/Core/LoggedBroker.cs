/*
 * Reads or writes the user's logged record on the remote database. Each call builds its own
 * FireBase session and signs in first. Only after sign-in does it touch the record, and it reports
 * back through the caller's callbacks. Read passes each snapshot's value to loggedEvent, and
 * raises error 9000 on a failed sign-in or a cancelled read. Write reports false when sign-in
 * fails; otherwise it reports the write's own result.
 */
using System;
using Ghost.Droid.Core;
using Ghost.Shared.Util;

namespace Ghost.Shared.Core
{
  public class LoggedBroker
  {
    private readonly int errorCodeBegin = 9000;
    private readonly string title = "LoggedBroker";
    public void Read(string user, Action<string> loggedEvent, Action<int> errorEvent)
    {
      FireBase fireBase = new FireBase(user);
      fireBase.Auth((authSuccess) =>
      {
        if (!authSuccess)
        {
          errorEvent?.Invoke(errorCodeBegin);
          return;
        }
        // The value callback can run more than once, so loggedEvent may fire repeatedly for one
        // Read call.
        fireBase.ReadLogged((snapshot) =>
        {
          string key = snapshot.Key;
          // The value is null when the record holds nothing; that null reaches loggedEvent
          // unchanged and is logged as "empty".
          string value = snapshot.GetValue(true)?.ToString();
          loggedEvent?.Invoke(value);
          Logger.Info(title, "ReadLogged : " + key + ", " + (value == null ? "empty" : value));
        }, (cancelled) => 
        {
          Logger.Info(title, "ReadLogged Failed");
          errorEvent?.Invoke(errorCodeBegin);
        });
      });
    }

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
        fireBase.WriteLogged((loggedSuccess) =>
        {
          Logger.Info(title, "WriteLogged : " + loggedSuccess.ToString());
          successEvent?.Invoke(loggedSuccess);
        });
      });
    }
  }



}
