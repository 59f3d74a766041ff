/*
 * Holds a database reference together with the child-event listener registered on it, so Clear can
 * later detach that same listener from that same reference.
 */
using Firebase.Database;

namespace Ghost.Droid.Core
{
    public class EventListenerKeeper
    {
        private readonly DatabaseReference reference;
        private readonly IChildEventListener listener;

        public EventListenerKeeper (DatabaseReference reference, IChildEventListener listener)
        {
            this.reference = reference;
            this.listener = listener;
        }

        public void Clear()
        {
            reference.RemoveEventListener (listener);
        }
    }
}
