/*
 * Keeps, in memory in one shared instance, the last time each peer was marked, so callers can tell
 * whether more than a minute has passed since then.
 */
using System;
using System.Collections.Generic;

namespace Ghost.Droid.Util {
    public class LastNotificationTimeSaver {

      private static LastNotificationTimeSaver instance;
      private readonly Dictionary<string, DateTime> times = new Dictionary<string, DateTime>();

      private LastNotificationTimeSaver() {
      }

      public static LastNotificationTimeSaver GetInstance() {
         if (instance == null) {
            instance = new LastNotificationTimeSaver();
         }
         return instance;
      }

      public void SetNow(string peer) {
         if (!times.ContainsKey(peer)) {
            times.Add(peer, DateTime.Now);
            return;
         }
         times[peer] = DateTime.Now;
      }

      /// <summary>
      /// An unknown peer counts as a long time. More than 60 whole seconds must pass: a peer marked
      /// at 10:00:00 gives false at 10:01:00 and true at 10:01:01.
      /// </summary>
      public bool IsLongTime(string peer) {
         if (!times.ContainsKey(peer)) {
            return true;
         }
         if ((DateTime.Now - times[peer]).TotalSeconds > 60) {
            return true;
         }
         return false;
      }
   }
}
