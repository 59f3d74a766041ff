/*
 * Drives simulated app devices through a friend's lifecycle: first start, invite, accept, rename
 * and remove. Each test checks both the rendered screen text and the saved data. Devices built on
 * one store folder share the claimed IDs, so one device can find another's ID. Device.Connected,
 * CreateID and Invite set up the starting state. AssertConnected ends the handshake tests by
 * checking that both sides hold the friend as Invite and can open what the other encrypts. The
 * last two tests call the ID generator and the RSA/AES contents encryption directly, with no
 * device.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Ghost.Shared.Core;
using Ghost.Shared.Util;
using Newtonsoft.Json.Linq;
using Xunit;
using File = System.IO.File;

namespace Ghost.Tests
{
    /// <summary>The first start, the main screen and the friends (invite, accept, profile, remove).</summary>
    public class PeerTests
    {
        [Fact]
        public void FirstStartClaimsAnIDShowsAndSharesItThenOpensTheMainScreen()
        {
            using var device = new Device(Device.NewStore());
            // The first tap starts claiming an ID. A second tap while that is still running should
            // only show the wait toast.
            device.Tap("start_button");
            Assert.Contains("toast \"Please wait while your ID is being created\"", device.Tap("start_button"));
            // Waits for the created-ID dialog and takes the six-character ID from the first
            // TextView that matches.
            var id = Regex.Match(device.WaitFor("UserDialog[\\s\\S]*CREATED ID"), "TextView \"([A-Z0-9]{6})\"").Groups[1].Value;
            // Reads database.json straight from the store. This proves the claim was saved under
            // the ID as its key, with a login time, uid and token.
            var user = JObject.Parse(File.ReadAllText(Path.Combine(device.Store, "database.json")))["users"][id];
            Assert.True((long)user["logged"] > 0);
            Assert.NotEmpty((string)user["uid"]);
            Assert.NotEmpty((string)user["token"]);

            // The first share tap should show the ShareDialog with the ID. The second tap goes on
            // to hand the text to the system.
            Assert.Matches("ShareDialog[\\s\\S]*\"" + id + "\"", device.Tap("share_button"));
            device.Tap("share_button");
            // "opened" reports what was sent out, which should be the plain-text share message.
            Assert.Contains("SEND text/plain text \"Add me by my ID : " + id + "\"", device.Do("opened"));
            Assert.Contains("My ID : " + id, device.WaitFor("== PeersActivity"));
        }

        [Fact]
        public void AnIDThatCannotBeClaimedEndsInSorryCantConnectToServer()
        {
            var store = Device.NewStore();
            // A folder where the tree's file belongs: every ID reads as free and no claim can be written.
            Directory.CreateDirectory(Path.Combine(store, "database.json"));
            using var device = new Device(store);
            device.Tap("start_button");
            // The claim fails because the store path is a folder, so the app should show this
            // error and close on OK.
            device.WaitFor("Sorry can't connect to server");
            Assert.Contains("== app closed", device.Tap("\"OK\""));
        }

        [Fact]
        public void MainScreenListsFriendsNewestFirstAndAReturningUserGoesStraightThere()
        {
            // Connected returns two devices that are already friends, each with its own ID.
            var (a, idA, b, idB) = Device.Connected();
            using (a)
            using (b)
            {
                // c shares a's store, so a can find and invite idC.
                using var c = new Device(a.Store);
                var idC = c.CreateID();
                a.Invite(idC);
                a.WaitFor("Pending");
                // Disposing a and building a new device on a's home folder acts as a restart of
                // the same user.
                a.Dispose();

                using var again = new Device(b.Store, a.Home);
                Assert.StartsWith("== PeersActivity", again.Last);
                // The regex asserts the order: C, invited last and still Pending, comes before B,
                // who shows a zero message count. That is newest first.
                again.WaitFor("My ID : " + idA + "[\\s\\S]*PeerItemView\\s+TextView \"\\w+\"\\s+TextView \"" + idC + "\"\\s+TextView \"Pending\""
                    + "\\s+\\[\\d+\\] PeerItemView\\s+TextView \"\\w+\"\\s+TextView \"" + idB + "\"\\s+TextView \"New messages : 0\"");
                b.OpenChat();
                b.Send("hello");
                // A message from b should raise the count on the restarted device, so it is live,
                // not just loaded.
                again.WaitFor("\"" + idB + "\"\\s+TextView \"New messages : 1\"");
            }
        }

        [Fact]
        public void InvitingByIDChecksItThenSendsTheInvitationAndListsTheFriendAsPending()
        {
            var store = Device.NewStore();
            using var a = new Device(store);
            using var b = new Device(store);
            var idA = a.CreateID();
            var idB = b.CreateID();
            b.Tap("@add");
            // Number gives the index of the matching view, which "type" then targets.
            int edit = b.Number("EditText");
            // '!' is not a typable ID character and is rejected with a toast.
            Assert.Contains("toast \"Invalid code\"", b.Do("type " + edit + " ab!"));
            // The field keeps "ab" and the preview shows the letters upper-cased.
            Assert.Matches("EditText \"ab\"\\s+LinearLayout\\s+TextView \"A\"\\s+TextView \"B\"", b.Last);
            // DoUntil keeps going until a toast appears, since the ID check is asynchronous.
            Assert.Contains("toast \"The ID is not exist\"", b.DoUntil("type " + edit + " ZZZZZZ", "toast"));
            Assert.Contains("toast \"Cannot add your own ID\"", b.DoUntil("type " + edit + " " + idB, "toast"));

            // Typing a's ID in lower case must still be accepted.
            b.Do("type " + edit + " " + idA.ToLowerInvariant());
            // Captures the profile name shown just before the ID in the pending row.
            var profile = Regex.Match(b.WaitFor("Pending"), "TextView \"(\\w+)\"\\s+TextView \"" + idA + "\"\\s+TextView \"Pending\"").Groups[1].Value;
            var pending = b.Peers().Single();
            Assert.Equal((idA, Peer.StateEnum.Outvite, null), (pending.PeerID, pending.State, pending.Public));
            Assert.NotNull(pending.Private);
            a.WaitFor("Accept the invitation from " + idB);

            b.Tap("@add");
            // A second invite to the same ID is refused, and the toast names the existing profile.
            Assert.Contains("toast \"ID already exists : " + profile + "\"", b.DoUntil("type " + b.Number("EditText") + " " + idA, "toast"));
        }

        [Fact]
        public void AcceptingInTheForegroundOrFromTheNotificationConnectsBothWithEachOthersKey()
        {
            var (a, idA, b, idB) = Device.Connected();
            using (a)
            using (b)
            {
                // Waits until a lists b before checking the keys on both sides.
                a.WaitFor("\"" + idB + "\"");
                AssertConnected(a, idB, b, idA);

                // Sending a to the background makes the next invitation arrive as a notification
                // instead of a dialog.
                a.Do("home");
                using var c = new Device(a.Store);
                var idC = c.CreateID();
                c.Invite(idA);
                a.WaitFor("notifications: 1");
                Assert.Contains("Invitation: Received invite from " + idC, a.Do("notifications"));
                // Opening the notification should bring up the same Yes/No accept dialog.
                a.Do("open 1");
                a.WaitFor("YesNoDialog[\\s\\S]*Accept the invitation from " + idC);
                a.Tap("\"Yes\"");
                // The inviter is told of the acceptance with a NotifyDialog.
                c.WaitFor("NotifyDialog[\\s\\S]*\"" + idA + " accepted the invitation\"");
                a.WaitFor("\"" + idC + "\"");
                AssertConnected(a, idC, c, idA);
            }
        }

        [Fact]
        public void FriendsProfileIsChangedButNotToAnEmptyOne()
        {
            var (a, idA, b, idB) = Device.Connected();
            using (a)
            using (b)
            {
                // A long press on the friend opens the menu with Modify.
                b.Do("hold " + b.Number("PeerItemView"));
                b.Tap("\"Modify\"");
                int edit = b.Number("EditText");
                // Types an empty text, which OK must reject.
                b.Do("type " + edit + " ");
                Assert.Contains("toast \"Profile too short\"", b.Tap("\"OK\""));
                b.Do("type " + edit + " Alice");
                Assert.Matches("TextView \"Alice\"\\s+TextView \"" + idA + "\"", b.Tap("\"OK\""));
                // The new profile is saved to the peer, not only shown on screen.
                Assert.Equal("Alice", b.Peers().Single().Profile);
            }
        }

        [Fact]
        public void RemovingAConnectedFriendOutvitesThemAndDropsTheChatWithItsFiles()
        {
            var (a, idA, b, idB) = Device.Connected();
            using (a)
            using (b)
            {
                // The file sits in b's home folder so that "pick" can send it.
                var file = Path.Combine(b.Home, "note.txt");
                File.WriteAllText(file, "hello file");
                b.OpenChat();
                b.Send("hello");
                b.Tap("@file");
                b.Do("pick " + file);
                a.OpenChat();
                // a's chat should show the text and a document icon for the file.
                a.WaitFor("\"hello\"[\\s\\S]*@ic_doc");
                var received = Directory.GetFiles(a.Home, "*", SearchOption.AllDirectories).Where(f => f.Contains("/download/")).ToList();
                Assert.NotEmpty(received);
                // Two rows: one for the text and one for the file.
                Assert.Equal(2, a.RowCount(idB));

                a.Do("back");
                a.Do("hold " + a.Number("PeerItemView"));
                a.Tap("\"Remove\"");
                a.Tap("\"Yes\"");
                a.WaitGone("PeerItemView");
                // Removal clears the peer, its chat rows and the downloaded files together.
                Assert.Empty(a.Peers());
                Assert.Equal(0, a.RowCount(idB));
                Assert.DoesNotContain(received, File.Exists);

                b.Do("back");
                // On b's side, a turns back into a pending invitation in the Outvite state.
                b.WaitFor("\"" + idA + "\"\\s+TextView \"Pending\"");
                Assert.Equal(Peer.StateEnum.Outvite, b.Peers().Single().State);
            }
        }

        /// <summary>PeerBroker's handshake: a pending friend removed here, their late acceptance, and an invitation from an outvited friend.</summary>
        [Fact]
        public void PendingFriendIsDroppedHereTheirLateAcceptanceIsOutvitedAndAnOutvitedFriendsInvitationIsAcceptedAtOnce()
        {
            var store = Device.NewStore();
            using var a = new Device(store);
            using var c = new Device(store);
            var idA = a.CreateID();
            var idC = c.CreateID();
            a.Invite(idC);
            a.WaitFor("Pending");
            a.Do("hold " + a.Number("PeerItemView"));
            a.Tap("\"Remove\"");
            // Removing a pending friend takes the row off at once.
            Assert.DoesNotContain("PeerItemView", a.Tap("\"Yes\""));
            Assert.Empty(a.Peers());

            c.WaitFor("YesNoDialog");
            c.Tap("\"Yes\"");
            // c's late acceptance leaves a on c as Pending, while a still holds no peer, so the
            // acceptance does not bring the removed friend back.
            c.WaitFor("\"" + idA + "\"\\s+TextView \"Pending\"");
            Assert.Empty(a.Peers());

            a.Invite(idC);
            a.WaitFor("\"" + idC + " accepted the invitation\"");
            c.WaitFor("\"" + idA + "\"\\s+TextView \"New messages");
            Assert.DoesNotContain("YesNoDialog", c.Last);
            AssertConnected(a, idC, c, idA);
        }

        [Fact]
        public void IDsAreSixUpperCaseLettersOrDigitsAndEitherCaseMayBeTyped()
        {
            // Generates 300 IDs straight from UserCreator, with no device or store.
            var ids = Enumerable.Range(0, 300).Select(_ => new UserCreator().Create()).ToList();
            Assert.All(ids, id => Assert.Matches("^[A-Z0-9]{6}$", id));
            // 300 IDs give 1800 characters, enough to expect all 26 letters and 10 digits to
            // appear.
            Assert.Equal(36, ids.SelectMany(id => id).Distinct().Count());
            // At least 296 of the 300 must be distinct, allowing only rare collisions.
            Assert.True(ids.Distinct().Count() > 295);

            // Both cases of letters count as typable. Punctuation, space and accented letters do
            // not.
            var typable = UserCreator.AvailableChar();
            Assert.All("AZaz09mQ", c => Assert.Contains(c.ToString(), typable));
            Assert.All("!-_ @.é", c => Assert.DoesNotContain(c.ToString(), typable));
        }

        [Fact]
        public void ContentsEncryptedForAFriendOpenOnlyWithTheirPrivateKeyAndEachMessageHasItsOwnKey()
        {
            var friend = new RSAKeyGenerator();
            // Non-ASCII text longer than 300 characters tests content larger than a single short
            // block.
            var text = "Meet at noon, 정오에 보자 " + new string('x', 300);
            var encrypt = new EncryptContents(friend.GetPublicKey());
            var key = encrypt.Base64AESKey();
            var contents = encrypt.Encrypt(text);

            Assert.Equal(text, new DecryptContents(friend.GetPrivateKey()).Decrypt(key, contents));
            Assert.Equal(encrypt.AESKey(), new DecryptContents(friend.GetPrivateKey()).Decrypt(key));
            // With any other private key, Decrypt returns null instead of throwing.
            Assert.Null(new DecryptContents(new RSAKeyGenerator().GetPrivateKey()).Decrypt(key, contents));
            // A new EncryptContents gives different output for the same text, so each message gets
            // a new key.
            Assert.NotEqual(contents, new EncryptContents(friend.GetPublicKey()).Encrypt(text));

            var block = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();
            // Only the first 37 of the 100 bytes are encrypted. They pad to the next multiple of
            // 16, which is 48, and decrypt back to exactly 37 bytes.
            var encrypted = new EncryptAES(encrypt.AESKey()).Encrypt(block, 37);
            Assert.Equal(48, encrypted.Length);
            Assert.Equal(block.Take(37), new DecryptAES(encrypt.AESKey()).Decrypt(encrypted));
        }

        /// <summary>Both hold the friend as connected, and what one encrypts with the key it holds the other opens.</summary>
        private static void AssertConnected(Device a, string idB, Device b, string idA)
        {
            // Single fails the test if the friend is missing or appears twice.
            var heldByA = a.Peers().Single(p => p.PeerID == idB);
            var heldByB = b.Peers().Single(p => p.PeerID == idA);
            Assert.Equal(Peer.StateEnum.Invite, heldByA.State);
            Assert.Equal(Peer.StateEnum.Invite, heldByB.State);
            // Checks both directions. to.Public is the friend's key as this side holds it, and
            // by.Private is the friend's own private key for this friendship.
            foreach (var (to, by) in new[] { (heldByA, heldByB), (heldByB, heldByA) })
            {
                using var rsa = new System.Security.Cryptography.RSACryptoServiceProvider();
                rsa.FromXmlString(to.Public);
                // Each public key must be a 2048-bit RSA key in XML form.
                Assert.Equal(2048, rsa.KeySize);
                var encrypt = new EncryptContents(to.Public);
                Assert.Equal("hi", new DecryptContents(by.Private).Decrypt(encrypt.Base64AESKey(), encrypt.Encrypt("hi")));
            }
        }
    }
}
