/*
 * Stores a user string under the "user" key in the app's default shared preferences and reads it
 * back, accepting only values that are exactly six characters long.
 */
using Android.Content;
using Android.Preferences;

namespace Ghost.Droid.Util {
   public class UserSaver {

      private readonly string key = "user";
      private readonly Context context;

      public UserSaver(Context context) {
         this.context = context;
      }

      public void PutUser(string user) {
         var editor = PreferenceManager.GetDefaultSharedPreferences(context).Edit();
         editor.PutString(key, user);
         // Apply updates the in-memory preferences at once and writes them to disk in the
         // background.
         editor.Apply();
      }

      public void RemoveUser() {
         var editor = PreferenceManager.GetDefaultSharedPreferences(context).Edit();
         editor.Remove(key);
         editor.Apply();
      }

      public bool IsUser() {
         if (GetUser() == null) {
            return false;
         }
         return true;
      }

      public string GetUser() {
         string result = PreferenceManager.GetDefaultSharedPreferences(context).GetString(key, null);
         if (result == null) {
            return null;
         }
         // A stored value of any other length reads as absent: after PutUser("abc"), GetUser gives
         // null and IsUser gives false.
         if (result.Length != 6) {
            return null;
         }
         return result;
      }
   }
}
