/*
 * Stores one auto-remove flag per peer in the default shared preferences, under "remover_" plus
 * the peer string. A missing key reads as true. Apply updates the in-memory preferences at once
 * and writes to disk in the background, so GetValue sees a change immediately.
 */
using Android.Content;
using Android.Preferences;

namespace Ghost.Droid.Private
{
    public class RemoverSaver
    {
        private readonly Context context;
        private readonly string peer;
        public RemoverSaver(Context context, string peer)
        {
            this.context = context;
            this.peer = peer;
        }
        public void Enable()
        {
            var prefs = PreferenceManager.GetDefaultSharedPreferences(context);
            var editor = prefs.Edit();
            editor.PutBoolean("remover_" + peer, true);
            editor.Apply();
        }
        public void Disable()
        {
            var prefs = PreferenceManager.GetDefaultSharedPreferences(context);
            var editor = prefs.Edit();
            editor.PutBoolean("remover_" + peer, false);
            editor.Apply();
        }
        public bool GetValue()
        {
            var prefs = PreferenceManager.GetDefaultSharedPreferences(context);
            return prefs.GetBoolean("remover_" + peer, true);
        }
    }
}
