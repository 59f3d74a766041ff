/*
 * Runs the friend list screen. The header and list are built first; then the screen either asks
 * InitialActivity for an ID or calls Start straight away. Start gives the user's ID to both broker
 * managers, subscribes to the friend broker's events, and creates a row broker per friend, then
 * starts a one-second refresh timer and handles any notification extras. Broker events become
 * adapter calls on the UI thread, and every handler and the timer are released in OnDestroy.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Ghost.Droid.Dialog;
using Ghost.Droid.Dialog.Common;
using Ghost.Droid.Intro;
using Ghost.Droid.Private;
using Ghost.Droid.Util;
using Ghost.Shared.Core;
using Ghost.Shared.Util;

namespace Ghost.Droid.Peers
{
    /// <summary>
    /// Launcher and main screen: the list of friends. It sends a new user to InitialActivity
    /// first, then starts the friend broker and one row broker per friend, so rows arrive and
    /// notify before any chat is opened. Notifications open it with the extras "type", "peer" and
    /// "publicKey".
    /// </summary>
    [Activity
        (
            Theme = "@style/DefaultTheme",
            Label = "PeersActivity",
            Icon = "@drawable/icon",
            MainLauncher = true,
            ConfigurationChanges
                = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class PeersActivity : AppCompatActivity
    {
        /// <summary>
        /// Request code that lets OnActivityResult pick out the answer from InitialActivity;
        /// results for any other code are ignored.
        /// </summary>
        public static readonly int initialCode = 45100;

        private PeerBroker peerBroker;
        private RecyclerView recycler;
        private TextView userView;

        /// <summary>
        /// handler and runable drive the refresh timer and are nulled in OnDestroy, which the
        /// runnable checks in order to stop. isAlive follows OnResume and OnPause, so ticks while
        /// the screen is paused skip the refresh.
        /// </summary>
        private Handler handler;
        private Java.Lang.Runnable runable;
        private bool isAlive;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The views are built before the ID check, so userView and recycler exist whenever
            // Start runs, whether that is now or after InitialActivity returns.
            InitView();

            if (!new UserSaver(this).IsUser())
            {
                // Start is deferred to OnActivityResult, so nothing is wired to the brokers until
                // an ID exists.
                StartActivityForResult(new Intent(this, typeof(InitialActivity)), initialCode);
                return;
            }

            Start();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode != initialCode)
            {
                return;
            }

            // Leaving the first start without an ID closes the app.
            if (resultCode != Result.Ok || !new UserSaver(this).IsUser())
            {
                Finish();
                return;
            }

            Start();
        }

        protected override void OnResume()
        {
            base.OnResume();

            isAlive = true;

            // peerBroker stays null until Start succeeds, so a resume before that only sets
            // isAlive.
            if (peerBroker != null)
            {
                peerBroker.Resume();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();

            // Clearing isAlive does not stop the timer; it keeps posting ticks but skips the
            // refresh.
            isAlive = false;
        }

        private void Start()
        {
            string user = new UserSaver(this).GetUser();
            userView.Text = "My ID : " + user;

            // Both managers get the user's ID before any broker is created from them.
            PeerBrokerManager.GetInstance().Init(user);
            RowBrokerManager.GetInstance().Init(user);

            peerBroker = PeerBrokerManager.GetInstance().Create();
            // If Create returns null, the screen keeps its views, but no event handlers, row
            // brokers, timer or notification handling are set up.
            if (peerBroker == null)
            {
                return;
            }

            // Every handler added here is removed in OnDestroy.
            peerBroker.SetEvent += SetEvent;
            peerBroker.AddEvent += AddEvent;
            peerBroker.UpdateEvent += UpdateEvent;
            peerBroker.RemoveEvent += RemoveEvent;
            peerBroker.InviteSynEvent += InviteSynEvent;
            peerBroker.InviteAckEvent += InviteAckEvent;
            peerBroker.ErrorEvent += ErrorEvent;
            // Init runs only after every handler is attached, so any event raised from it already
            // has a listener.
            peerBroker.Init();

            // Row brokers are created for the friends known after Init; friends added later get
            // theirs in AddEvent.
            foreach (Peer peer in peerBroker.GetList().List())
            {
                CreateRowBroker(peer);
            }

            InitTimer();

            OpenFromNotification();
        }

        private void CreateRowBroker(Peer peer)
        {
            // When Create returns null, Init is skipped.
            RowBrokerManager.GetInstance().Create(peer)?.Init();
        }

        /// <summary>
        /// A notification names what it was about in "type": an invitation, an acceptance, or
        /// else the format of a new message from "peer".
        /// </summary>
        private void OpenFromNotification()
        {
            string type = Intent.GetStringExtra("type");
            string peer = Intent.GetStringExtra("peer");
            // An ordinary launch carries neither extra and stops here; both extras are needed
            // before anything is done.
            if (type == null || peer == null)
            {
                return;
            }

            if (type == "InviteSynBackground")
            {
                // The publicKey extra is passed on as read, which is null when the intent does not
                // carry it.
                AskInvite(peer, Intent.GetStringExtra("publicKey"));
            }
            else if (type == "InviteAckBackground")
            {
                new NotifyDialog(peer + " accepted the invitation", this).Show();
            }
            else
            {
                // Any other type value opens the chat with that friend.
                OpenPrivate(peer);
            }
        }

        /// <summary>
        /// One tick per second refreshes the received counts while the screen is shown.
        /// </summary>
        private void InitTimer()
        {
            handler = new Handler();
            // The runnable re-posts itself before it checks isAlive, so ticking continues through
            // pauses. It stops only after OnDestroy has removed it and nulled both fields.
            runable = new Java.Lang.Runnable(() => {

                // After OnDestroy both fields are null, so a tick that is already running returns
                // without posting again.
                if (handler == null || runable == null)
                {
                    return;
                }

                handler.PostDelayed(runable, 1000);

                if (!isAlive)
                {
                    return;
                }

                (recycler?.GetAdapter() as PeerItemAdapter)?.UpdateTimer();
            });
            handler.PostDelayed(runable, 1000);
        }

        private void InitView()
        {
            Window.DecorView.SetBackgroundColor(Color.ParseColor("#333333"));

            var root = new LinearLayout(this)
            {
                Orientation = Orientation.Vertical
            };
            root.AddView(CreateHeader());
            root.AddView(CreateRecycler());

            SetContentView(root);
        }

        private LinearLayout CreateHeader()
        {
            var header = new LinearLayout(this)
            {
                Orientation = Orientation.Horizontal
            };
            header.SetGravity(GravityFlags.CenterVertical);
            int padding = PXConvertor.GetInstance().ToPX(12);
            header.SetPadding(padding, padding, padding, padding);

            userView = new TextView(this);
            userView.SetTextSize(ComplexUnitType.Sp, 20);
            userView.SetTextColor(Color.White);
            // A width of 0 with weight 1 makes the ID text take all the header space the invite
            // button leaves.
            userView.LayoutParameters = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent) { Weight = 1 };
            header.AddView(userView);

            var invite = new ImageButton(this);
            invite.SetImageResource(Resource.Drawable.add);
            invite.SetBackgroundColor(Color.Transparent);
            invite.Click += (sender, e) => {
                new InviteDialog(this).Show();
            };
            header.AddView(invite);

            return header;
        }

        private RecyclerView CreateRecycler()
        {
            recycler = new RecyclerView(this);
            recycler.SetAdapter(new PeerItemAdapter(this));
            recycler.SetLayoutManager(new LinearLayoutManager(this));
            recycler.SetBackgroundColor(new Color(233, 233, 233));
            // A height of 0 with weight 1 lets the list fill the screen below the header.
            recycler.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 0) { Weight = 1 };
            return recycler;
        }

        public void OpenPrivate(string peer)
        {
            Intent intent = new Intent(this, typeof(PrivateActivity));
            // This is the same peer extra name that OpenFromNotification reads, so both paths open
            // the chat with just the friend's ID.
            intent.PutExtra("peer", peer);
            StartActivity(intent);
        }

        public void SelectPeer(Peer peer)
        {
            // A long tap offers Modify, which asks for a new profile, or Remove, which asks for
            // confirmation. The peerBroker?. calls do nothing if a dialog is answered after
            // OnDestroy has cleared the broker.
            new PeerDialog(this, peer, (selectType) => {
                if (selectType == PeerDialog.SelectType.Modify)
                {
                    new ProfileDialog(this, peer.Profile, (profile) => {
                        peerBroker?.Modify(peer.PeerID, profile);
                    }).Show();
                }
                else if (selectType == PeerDialog.SelectType.Remove)
                {
                    new YesNoDialog("Remove " + peer.Profile + "?", this, (select) => {
                        if (select == YesNoDialog.SelectType.Yes)
                        {
                            peerBroker?.Remove(peer);
                        }
                    }).Show();
                }
            }).Show();
        }

        private void AskInvite(string peer, string publicKey)
        {
            new YesNoDialog("Accept the invitation from " + peer + "?", this, (select) => {
                if (select == YesNoDialog.SelectType.Yes)
                {
                    // Accepting the invitation answers with a generated profile and the public key
                    // that came with it.
                    peerBroker?.InviteAck(peer, new AutoProfile().Profile(), publicKey);
                }
            }).Show();
        }

        /// <summary>
        /// Broker events may arrive off the UI thread, so changes are marshalled through
        /// RunOnUiThread.
        /// </summary>
        private void SetEvent(List<Peer> peerList)
        {
            // Set replaces the whole list. The adapter is looked up inside the UI-thread action,
            // so it is read when the action runs.
            RunOnUiThread(() => {
                (recycler?.GetAdapter() as PeerItemAdapter)?.Set(peerList);
            });
        }

        private void AddEvent(Peer peer)
        {
            RunOnUiThread(() => {
                // The new friend's row broker is created before the row is added, so a row bound
                // straight away can find it for its message count.
                CreateRowBroker(peer);
                (recycler?.GetAdapter() as PeerItemAdapter)?.Add(peer);
            });
        }

        private void UpdateEvent(Peer peer)
        {
            RunOnUiThread(() => {
                (recycler?.GetAdapter() as PeerItemAdapter)?.Update(peer);
            });
        }

        /// <summary>
        /// A removed friend's chat goes with it: its rows, files and listeners.
        /// </summary>
        private void RemoveEvent(Peer peer)
        {
            RunOnUiThread(() => {
                RowBrokerManager.GetInstance().Destroy(peer.PeerID);
                (recycler?.GetAdapter() as PeerItemAdapter)?.Remove(peer);
            });
        }

        /// <summary>
        /// In the background PeerBrokerManager posts a notification instead.
        /// </summary>
        private void InviteSynEvent(string peer, string publicKey)
        {
            RunOnUiThread(() => {
                // While the app is in the background this screen drops the event and shows no
                // dialog.
                if (App.GetInstance().IsBackground())
                {
                    return;
                }
                AskInvite(peer, publicKey);
            });
        }

        private void InviteAckEvent(string peer)
        {
            RunOnUiThread(() => {
                if (App.GetInstance().IsBackground())
                {
                    return;
                }
                new NotifyDialog(peer + " accepted the invitation", this).Show();
            });
        }

        private void ErrorEvent(int code)
        {
            RunOnUiThread(() => {
                // Only the numeric code is shown, briefly; nothing else is done with the error.
                Toast.MakeText(this, "Critical error : " + code, ToastLength.Short).Show();
            });
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The pending tick is removed, and nulling both fields stops a tick that is already
            // running from posting again.
            if (handler != null && runable != null)
            {
                handler.RemoveCallbacks(runable);
            }
            handler = null;
            runable = null;

            // peerBroker is null if Start never ran or Create returned null, and then there is
            // nothing to unsubscribe.
            if (peerBroker == null)
            {
                return;
            }

            peerBroker.SetEvent -= SetEvent;
            peerBroker.AddEvent -= AddEvent;
            peerBroker.UpdateEvent -= UpdateEvent;
            peerBroker.RemoveEvent -= RemoveEvent;
            peerBroker.InviteSynEvent -= InviteSynEvent;
            peerBroker.InviteAckEvent -= InviteAckEvent;
            peerBroker.ErrorEvent -= ErrorEvent;
            // After this, OnResume and the dialog callbacks that use peerBroker?. no longer reach
            // the broker.
            peerBroker = null;
        }
    }
}
