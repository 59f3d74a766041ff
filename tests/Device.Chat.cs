using System.Text.RegularExpressions;

namespace Ghost.Tests
{
    /// <summary>Chat steps as a user takes them (text panel, long-press menu, remove dialog).</summary>
    public sealed partial class Device
    {
        /// <summary>The Firebase replacement folder this device shares with the others.</summary>
        public string Store => process.StartInfo.Environment["GHOST_FIREBASE_DIR"];

        /// <summary>On the main screen, opens the chat with the friend whose line matches (the first by default).</summary>
        public string OpenChat(string friend = "PeerItemView")
        {
            WaitFor(friend);
            TapAbove(friend);
            return WaitFor("== PrivateActivity");
        }

        /// <summary>Opens the text panel, types the text and taps send.</summary>
        public string Send(string text)
        {
            Tap("@text");
            Do("type " + Number("EditText") + " " + text);
            return Tap("@sendMessage");
        }

        /// <summary>Taps the nearest numbered view at or above the first line matching the pattern (a label inside it).</summary>
        public string TapAbove(string pattern) => Above("tap", pattern);

        /// <summary>Long-presses the nearest numbered view at or above the first line matching the pattern.</summary>
        public string HoldAbove(string pattern) => Above("hold", pattern);

        private string Above(string command, string pattern)
        {
            var lines = Last.Split('\n');
            int i = System.Array.FindIndex(lines, l => Regex.IsMatch(l, pattern));
            for (; i >= 0; i--)
            {
                var match = Regex.Match(lines[i], @"\[(\d+)\]");
                if (match.Success)
                    return Do(command + " " + match.Groups[1].Value);
            }
            throw new System.InvalidOperationException("nothing numbered at /" + pattern + "/:\n" + Last);
        }

        /// <summary>Long-presses the message, taps Remove and shows the "Remove from where?" dialog.</summary>
        public string AskRemove(string text)
        {
            Do("hold " + Number("\"" + Regex.Escape(text) + "\""));
            return TapAbove("\"Remove\"");
        }

        /// <summary>Lets the device run until nothing on its screen matches the pattern.</summary>
        public string WaitGone(string pattern) => WaitFor(@"^(?![\s\S]*" + pattern + ")");

        /// <summary>A new device on the inviter's store that invites the given (foreground) device, which accepts.</summary>
        public static (Device c, string idC) Befriend(Device a, string idA)
        {
            var c = new Device(a.Store);
            var idC = c.CreateID();
            c.Invite(idA);
            a.WaitFor("YesNoDialog");
            a.Tap("\"Yes\"");
            c.WaitFor("accepted the invitation");
            c.Tap("\"OK\"");
            a.WaitFor(idC);
            return (c, idC);
        }
    }
}
