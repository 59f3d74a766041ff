/*
 * Runs the chat end to end on two or three Device processes that share one store folder, then
 * checks single rules of the app directly. ChatTests drives each device with screen commands, such
 * as tapping, typing, holding and going offline. It matches each printed screen with regexes,
 * where [\s\S]* lets one pattern span several lines of the tree. ChatRuleTests reaches private
 * members by reflection to test the app's rules for row states, friend actions, list grouping and
 * notification timing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Ghost.Droid.Private;
using Ghost.Droid.Util;
using Ghost.Shared.Core;
using SQLite;
using Xunit;
using ItemType = Ghost.Droid.Private.RowItemViewType.Type;

namespace Ghost.Tests
{
    /// <summary>Texts between two connected devices, as their users see them.</summary>
    public class ChatTests
    {
        /// <summary>
        /// Formatted as year/month/day plus the abbreviated weekday, using the en-US culture so the
        /// weekday is in English whatever the machine's culture. This is the text the chat's date
        /// header is expected to show.
        /// </summary>
        private static readonly string Today = DateTime.Now.ToString("yyyy/MM/dd ddd", CultureInfo.GetCultureInfo("en-US"));

        [Fact]
        public void TextIsSentEncryptedFlowingThenCompletedAndTheFriendReadsIt()
        {
            var (a, idA, b, idB) = Device.Connected();
            using (a)
            using (b)
            {
                // Sending from an empty text box must not add a text row.
                b.OpenChat();
                b.Tap("@text");
                Assert.DoesNotContain("RowItemTextView", b.Tap("@sendMessage"));

                // With both devices offline, b's row first shows "Flowing" above the text. It
                // becomes "Completed" only once b is back online.
                a.Do("offline");
                b.Tap("@text");
                b.Do("type " + b.Number("EditText") + " Meet at noon");
                b.Do("offline");
                Assert.Matches("\"Flowing\"[\\s\\S]*\"Meet at noon\"", b.Tap("@sendMessage"));
                b.Do("online");
                b.WaitFor("\"Completed\"");
                // The shared store records the row's type, but it must not hold the plain text.
                var tree = System.IO.File.ReadAllText(Path.Combine(b.Store, "database.json"));
                Assert.Contains("\"type\":\"Text\"", tree);
                Assert.DoesNotContain("Meet at noon", tree);

                a.Do("online");
                a.OpenChat();
                a.WaitFor("\"Meet at noon\"");

                // c shares b's store but never accepts b's invitation. Sending to c therefore
                // fails with a toast, and no row is added.
                using var c = new Device(b.Store);
                var idC = c.CreateID();
                b.Do("back");
                b.Invite(idC);
                b.WaitFor("Pending");
                b.OpenChat(idC);
                b.Send("Are you there");
                Assert.Contains("toast \"Unable to connect to your friend\"", b.Last);
                Assert.DoesNotContain("Are you there", b.Last);
            }
        }

        [Fact]
        public void MessagesArriveOnOpeningAndLiveWithDateHeaderSeenReceiptsJumpBarAndToast()
        {
            var (a, idA, b, idB) = Device.Connected();
            using (a)
            using (b)
            {
                // a is disposed early so that b's messages wait in the store. a2 reuses a's Home
                // folder, so it starts with a's identity and friends.
                a.Dispose();
                b.OpenChat();
                b.Send("one");
                b.Send("two");
                b.WaitFor("\"Completed\"[\\s\\S]*\"Completed\"");

                using var a2 = new Device(b.Store, a.Home);
                a2.WaitFor("New messages : 2");
                // c is needed later, to send from a second friend while a2 has b's chat open.
                var (c, idC) = Device.Befriend(a2, idA);
                using (c)
                {
                    var chat = a2.OpenChat(idB);
                    Assert.Matches("DateItemView\\s+ImageView\\s+TextView \"" + Today + "\"[\\s\\S]*\"one\"[\\s\\S]*\"two\"", chat);
                    b.WaitFor("\"Seen\"[\\s\\S]*\"Seen\"");

                    // Scrolling the list to position 2 moves it off the bottom. A new message then
                    // brings up the jump bar instead of scrolling the list.
                    a2.Do("type " + a2.Number("RecyclerView") + " 2");
                    b.Send("three");
                    a2.WaitFor("ScollToBottomView");
                    Assert.DoesNotContain("ScollToBottomView", a2.Tap("ScollToBottomView"));
                    Assert.Contains("\"three\"", a2.Last);

                    a2.Do("wait 1500"); // the chat counts rows from its first second on
                    c.OpenChat();
                    c.Send("from C");
                    // The C# string "\\\\n" becomes the regex \\n. This matches the literal
                    // backslash-n that Screen.Quote writes in place of a newline inside the toast
                    // text.
                    a2.WaitFor("toast \"New message received\\\\n[^\"]* : 1\"");
                }
            }
        }

        [Fact]
        public void MessageIsRemovedOnMySideTheFriendsSideOrBoth()
        {
            var (a, idA, b, idB) = Device.Connected();
            using (a)
            using (b)
            {
                b.OpenChat();
                b.Send("unseen");
                b.WaitFor("\"Completed\"");
                // a has not opened the chat yet, so the row stays Completed rather than Seen, and
                // the dialog offers only "My side".
                var unseen = b.AskRemove("unseen");
                Assert.DoesNotContain("Friend's side", unseen);
                Assert.DoesNotContain("Both sides", unseen);
                b.Do("back");
                // Opening a's chat first makes the next three rows reach "Seen". That unlocks the
                // Friend's side and Both sides choices.
                a.OpenChat();
                b.Send("mine");
                b.Send("theirs");
                b.Send("both");
                b.WaitFor("\"Seen\"[\\s\\S]*\"Seen\"[\\s\\S]*\"Seen\"");

                b.AskRemove("mine");
                b.Tap("\"My side\"");
                Assert.DoesNotContain("\"mine\"", b.Last);

                // Removing on the friend's side deletes the row on a and shows a toast on a. b
                // keeps its row but marks it "Alone".
                b.AskRemove("theirs");
                b.Tap("\"Friend's side\"");
                a.WaitFor("toast \"Your friend removed a message\"");
                a.WaitGone("\"theirs\"");
                Assert.Matches("\"Alone\"[\\s\\S]*\"theirs\"", b.WaitFor("toast \"Friend's message removed\""));
                // For a row already removed on the friend's side, that choice is labelled as done
                // and "Both sides" is no longer offered.
                var again = b.AskRemove("theirs");
                Assert.Contains("Friend's side(Already removed)", again);
                Assert.DoesNotContain("Both sides", again);
                b.Do("back");

                b.AskRemove("both");
                Assert.DoesNotContain("\"both\"", b.Tap("\"Both sides\""));
                a.WaitGone("\"both\"");

                // A row a received offers only "My side". Removing it on a leaves b's "theirs" row
                // in place.
                var inbound = a.AskRemove("mine");
                Assert.DoesNotContain("Friend's side", inbound);
                Assert.DoesNotContain("\"mine\"", a.Tap("\"My side\""));
                Assert.Contains("\"theirs\"", b.Do("screen"));
            }
        }

        [Fact]
        public void AutoRemoveDropsRowsRemovedOnTheOtherSideAfter24HoursAndTurningItOnRestartsTheirClocks()
        {
            var (a, idA, b, idB) = Device.Connected();
            // store and home are read before b is disposed so that the later devices can reopen
            // the same data.
            string store = b.Store, home = b.Home;
            using (a)
            using (b)
            {
                a.OpenChat();
                b.OpenChat();
                b.Send("old");
                b.Send("young");
                b.WaitFor("\"Seen\"[\\s\\S]*\"Seen\"");
                foreach (var text in new[] { "old", "young" })
                {
                    b.AskRemove(text);
                    b.Tap("\"Friend's side\"");
                    b.WaitFor("toast \"Friend's message removed\"");
                }
                b.WaitFor("\"Alone\"[\\s\\S]*\"old\"[\\s\\S]*\"Alone\"[\\s\\S]*\"young\"");
                // A row just marked Alone shows a countdown that starts at 23:59.
                Assert.Contains("\"23:59 left\"", b.Last);
                b.Tap("@more");
                Assert.DoesNotContain("left\"", b.Tap("\"Auto-remove off\""));
                Assert.Contains("toast \"Off auto remove\"", b.Last);
            }

            // Age runs only after b is disposed, so no device holds the database while its clocks
            // are rewritten.
            Age(home);
            using (var b2 = new Device(store, home))
            {
                b2.OpenChat();
                b2.Do("wait 1500");
                b2.Tap("@more");
                // Turning auto-remove back on restarts every Alone row's clock. Both rows show
                // 23:59 again, even "old", which was just aged past 24 hours.
                var on = b2.Tap("\"Auto-remove on\"");
                Assert.Contains("toast \"On auto remove\"", on);
                Assert.Matches("\"23:59 left\"[\\s\\S]*\"old\"[\\s\\S]*\"23:59 left\"[\\s\\S]*\"young\"", on);
            }

            // After the second Age only "old" is past 24 hours (25 hours against 23), so it alone
            // disappears.
            Age(home);
            using (var b3 = new Device(store, home))
            {
                b3.OpenChat();
                Assert.Contains("\"young\"", b3.WaitGone("\"old\""));
            }
        }

        /// <summary>Moves the clocks of the device's rows back: "old" by 25 hours, "young" by 23.</summary>
        private static void Age(string home)
        {
            // Opens the device's own SQLite file under Home/Documents, not the shared store.
            using var db = new SQLiteConnection(Path.Combine(home, "Documents", "ghost.db"));
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // Sets StartedTime to 25 hours earlier in milliseconds (25 × 3,600,000 = 90,000,000).
            // "young" gets 23 hours, 82,800,000.
            db.Execute("UPDATE Row SET StartedTime = ? WHERE Contents = ?", now - 25 * 3600000L, "old");
            db.Execute("UPDATE Row SET StartedTime = ? WHERE Contents = ?", now - 23 * 3600000L, "young");
        }

        [Fact]
        public void InTheBackgroundMessagesNotifyOnceAMinuteAndAcceptancesNotify()
        {
            var (a, idA, b, idB) = Device.Connected();
            using (a)
            using (b)
            {
                // a goes to the launcher, so incoming messages become notifications instead of
                // rows on screen.
                a.Do("home");
                b.OpenChat();
                b.Send("one");
                b.Send("two");
                b.WaitFor("\"Completed\"[\\s\\S]*\"Completed\"");
                // Two messages from the same friend within a minute produce a single notification.
                a.WaitFor("notifications: 1");
                a.Do("wait 1500");
                Assert.Contains("1. New message arrived: message from " + idB + "\n== launcher", a.Do("notifications"));
                // Opening the notification leads into the chat with both messages.
                a.Do("open 1");
                a.WaitFor("== PrivateActivity[\\s\\S]*\"one\"[\\s\\S]*\"two\"");

                a.Do("back");
                using var c = new Device(b.Store);
                c.CreateID();
                c.Invite(idA);
                c.Do("home");
                // An invitation from c arrives on a, which is in the foreground, as a Yes/No
                // dialog. Accepting it sends c a notification because c is at its launcher.
                a.WaitFor("YesNoDialog");
                a.Tap("\"Yes\"");
                Assert.Contains(idA + " accepted the invitation", c.WaitFor("notifications: 1") + c.Do("notifications"));
                c.Do("open 1");
                c.WaitFor("NotifyDialog[\\s\\S]*\"" + idA + " accepted the invitation\"");
            }
        }

        [Fact]
        public void ChatShowsNetworkIsOfflineWhileOffline()
        {
            var (a, idA, b, idB) = Device.Connected();
            using (a)
            using (b)
            {
                // The offline banner is absent while online. It appears after going offline and
                // leaves once the device is back online.
                b.OpenChat();
                Assert.DoesNotContain("Network is offline", b.Last);
                b.Do("offline");
                b.WaitFor("\"Network is offline\"");
                b.Do("online");
                b.WaitGone("Network is offline");
            }
        }
    }

    /// <summary>The rules the chat tests above rest on.</summary>
    public class ChatRuleTests
    {
        /// <summary>
        /// Each case gives a current state, a proposed state and whether RowBroker accepts the
        /// change. Among the cases listed, Completed never goes back to Flowing and cannot be
        /// removed directly.
        /// </summary>
        [Theory]
        [InlineData(Row.StateEnum.Flowing, Row.StateEnum.Completed, true)]
        [InlineData(Row.StateEnum.Flowing, Row.StateEnum.Failed, true)]
        [InlineData(Row.StateEnum.Failed, Row.StateEnum.Flowing, true)]
        [InlineData(Row.StateEnum.Completed, Row.StateEnum.Flowing, false)]
        [InlineData(Row.StateEnum.Completed, Row.StateEnum.Seen, true)]
        [InlineData(Row.StateEnum.Seen, Row.StateEnum.Seen, false)]
        [InlineData(Row.StateEnum.Alone, Row.StateEnum.Seen, false)]
        [InlineData(Row.StateEnum.Completed, Row.StateEnum.Alone, true)]
        [InlineData(Row.StateEnum.Seen, Row.StateEnum.Alone, true)]
        [InlineData(Row.StateEnum.Seen, Row.StateEnum.Remove, true)]
        [InlineData(Row.StateEnum.Alone, Row.StateEnum.Remove, true)]
        [InlineData(Row.StateEnum.Completed, Row.StateEnum.Remove, false)]
        public void RowStateMovesOnlyTheAllowedWays(Row.StateEnum from, Row.StateEnum to, bool allowed)
        {
            // The broker's ids are placeholders. IsUpdatableState is private and is found by name,
            // so renaming it or changing its parameters breaks this lookup.
            var broker = new RowBroker("USER01", new Peer { PeerID = "PEER01" });
            var method = typeof(RowBroker).GetMethod("IsUpdatableState", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(allowed, method.Invoke(broker, new object[] { from, to }));
        }

        [Theory]
        [InlineData("Seen", Row.StateEnum.Seen, null)]
        [InlineData("AloneSyn", Row.StateEnum.Remove, "AloneAck")]
        [InlineData("AloneAck", Row.StateEnum.Alone, null)]
        public void FriendsActionSetsTheRowsStateAndOnlyAloneSynIsAnswered(string action, Row.StateEnum state, string answer)
        {
            // Maps a friend's action name to the row state it sets. Only AloneSyn returns an
            // answer to send back (AloneAck); the others return null.
            var type = new RowActionType(action);
            Assert.Equal(state, type.State());
            Assert.Equal(answer, type.Ack());
        }

        [Fact]
        public void RowsAreGroupedByDayWithHeadersAndSpacedBySenderAndMinute()
        {
            // Noon today in local time, so that adding up to two minutes stays within the same
            // day. yesterday is exactly 86,400,000 ms earlier.
            long noon = new DateTimeOffset(DateTime.Today.AddHours(12)).ToUnixTimeMilliseconds();
            long yesterday = noon - 86400000L;
            var adapter = new RowItemAdapter(null);
            var old = Text(1, yesterday, Row.FlowEnum.InBound);
            // Rows are given newest first, and the adapter keeps that order. Reading down the
            // list, t2 (out) and t3 (in) are 1 s apart but have different senders, so a Space goes
            // between them. t3 and t4 share a sender but are 60 s apart, so a Space goes between
            // them too. A Date header follows the oldest row of each day.
            adapter.Set(new List<Row> { Text(2, noon + 61000, Row.FlowEnum.OutBound), Text(3, noon + 60000, Row.FlowEnum.InBound), Text(4, noon, Row.FlowEnum.InBound), old });
            Assert.Equal(new[] { ItemType.TextOutBound, ItemType.Space, ItemType.TextInBound, ItemType.Space, ItemType.TextInBound, ItemType.Date, ItemType.TextInBound, ItemType.Date }, Types(adapter));

            // t5 is outbound and 0.5 s after t2, so the two sit together with no Space. t6 is
            // inbound and lands on top, followed by a Space.
            adapter.Add(Text(5, noon + 61500, Row.FlowEnum.OutBound));
            adapter.Add(Text(6, noon + 120000, Row.FlowEnum.InBound));
            Assert.Equal(new[] { ItemType.TextInBound, ItemType.Space, ItemType.TextOutBound, ItemType.TextOutBound, ItemType.Space }, Types(adapter).Take(5));

            // Removing yesterday's only row removes its Date header as well, leaving today's
            // header as the last item.
            adapter.Remove(old);
            Assert.Equal(new[] { ItemType.TextInBound, ItemType.Date }, Types(adapter).Skip(Types(adapter).Length - 2));
            Assert.Equal(1, Types(adapter).Count(t => t == ItemType.Date));
        }

        private static Row Text(int id, long timestamp, Row.FlowEnum flow) =>
            new Row { ID = id, Peer = "PEER01", Format = Row.FormatEnum.Text, RowKey = "k" + id, Contents = "t" + id, Timestamp = timestamp, Flow = flow, State = Row.StateEnum.Completed };

        /// <summary>
        /// Reads the view type at each adapter position, top to bottom.
        /// </summary>
        private static ItemType[] Types(RowItemAdapter adapter) =>
            Enumerable.Range(0, adapter.ItemCount).Select(i => (ItemType)adapter.GetItemViewType(i)).ToArray();

        [Fact]
        public void NotificationsForAFriendComeAtMostOnceAMinute()
        {
            // Rewrites the private "times" map by reflection to fake earlier notification times.
            // 59 s ago is still too recent, while 61 s ago allows a new notification.
            var saver = LastNotificationTimeSaver.GetInstance();
            var times = (Dictionary<string, DateTime>)typeof(LastNotificationTimeSaver).GetField("times", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(saver);
            Assert.True(saver.IsLongTime("FRIEND1"));
            saver.SetNow("FRIEND1");
            Assert.False(saver.IsLongTime("FRIEND1"));
            Assert.True(saver.IsLongTime("FRIEND2"));
            times["FRIEND1"] = DateTime.Now.AddSeconds(-59);
            Assert.False(saver.IsLongTime("FRIEND1"));
            times["FRIEND1"] = DateTime.Now.AddSeconds(-61);
            Assert.True(saver.IsLongTime("FRIEND1"));
        }
    }
}
