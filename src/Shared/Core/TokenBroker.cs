/*
 * Stores a token for the user. It signs in with a fresh FireBase session, then writes the token.
 * successEvent gets false on a failed sign-in, otherwise the write's own result.
 */
using System;
using Ghost.Droid.Core;
using Ghost.Shared.Util;

namespace Ghost.Shared.Core
{
  public class TokenBroker
  {
    private readonly string title = "TokenBroker";


    public void Write(string user, string token, Action<bool> successEvent)
    {
      FireBase fireBase = new FireBase(user);
      fireBase.Auth((authSuccess) =>
      {
        if (!authSuccess)
        {
          successEvent?.Invoke(false);
          return;
        }
        fireBase.WriteToken(token, (tokenSuccess) =>
        {
          Logger.Info(title, "TokenWrite : " + tokenSuccess.ToString());
          successEvent?.Invoke(tokenSuccess);
        });
      });
    }
  }
}
