/*
 * Shows a chat screen for one peer, whose ID arrives as the "peer" intent extra. The activity
 * finishes at once if that extra is missing or empty, or if no row broker exists for it. Views are
 * built in code: a toolbar and a reversed RecyclerView under a dimming overlay, with a BottomView
 * input bar below. Nine broker events are moved onto the UI thread and passed to the
 * RowItemAdapter, and a one-second repeating Runnable refreshes the online state, toasts news from
 * other peers and purges expired rows until OnDestroy unsubscribes and stops it. Camera, video and
 * picked files all end in Upload, which copies remote content to a local file first and enforces
 * size limits.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Ghost.Droid.Core;
using Ghost.Droid.Util;
using Ghost.Shared.Core;
using static Android.Support.V7.Widget.RecyclerView;
using System.IO;
using Ghost.Shared.Util;

namespace Ghost.Droid.Private
{
    /// <summary>
    /// Because orientation and screen-size changes are handled in place, rotation does not recreate
    /// the activity, so the broker subscriptions and timer set up in OnCreate survive it.
    /// </summary>
    [Activity
        (
            Theme = "@style/DefaultTheme", 
            Label = "PrivateActivity", 
            ConfigurationChanges 
                = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class PrivateActivity : AppCompatActivity
    {
        /*events*/
        private class ScrollListener : OnScrollListener
        {
            /// <summary>
            /// Runs on every scroll event while the newest row is in view, not just once when it is
            /// reached; a null action does nothing.
            /// </summary>
            private readonly Action bottomEvent;

            public ScrollListener(Action bottomEvent)
            {
                this.bottomEvent = bottomEvent;
            }

            /// <summary>
            /// With ReverseLayout set in CreateRecycler, position 0 is the newest row, drawn at the
            /// bottom, so a first visible position of 0 means the user is at the bottom; NoPosition
            /// covers an empty list.
            /// </summary>
            public override void OnScrolled
                (RecyclerView recyclerView, int dx, int dy)
            {
                base.OnScrolled(recyclerView, dx, dy);

                var manager 
                    = recyclerView.GetLayoutManager() as LinearLayoutManager;

                // FindFirstVisibleItemPosition exists only on LinearLayoutManager, so any other
                // manager makes this a no-op.
                if (manager == null)
                {
                    return;
                }

                int pos = manager.FindFirstVisibleItemPosition();

                if (pos == RecyclerView.NoPosition || pos == 0)
                {
                    bottomEvent?.Invoke();
                }
            }
        }

        /*model*/
        public static readonly int takePhotoCode = 45120;
        /// <summary>
        /// Request codes compared against requestCode in OnActivityResult to tell which launched
        /// activity returned; they only need to differ from one another.
        /// </summary>
        public static readonly int recordVideoCode = 45121;
        public static readonly int pickFileCode = 45123;



        /// <summary>
        /// Broker for this peer's rows, fetched in InitBroker and shared by the send callbacks, the
        /// timer and Upload; ClearBroker sets it back to null in OnDestroy.
        /// </summary>
        private RowBroker rowBroker;

        /*view*/
        private RecyclerView recycler;
        /// <summary>
        /// Button shown when a row arrives while the user is scrolled away from the newest row; its
        /// own click or scrolling back to the bottom hides it.
        /// </summary>
        private ScollToBottomView scrollToBottom;
        private FrameLayout bodyLayout;
        private BottomView bottomView;
        /// <summary>
        /// Full-screen dimming view stacked over the chat body and handed to BottomView; it starts
        /// Gone and is clickable, so while visible it takes the taps meant for the views beneath.
        /// </summary>
        private View overlayView;

        /*handler*/
        private long newRowCheckPointTime;
        /// <summary>
        /// Together with runable, forms the repeating timer; ClearTimer nulls both, and the
        /// runnable checks for that to stop posting itself.
        /// </summary>
        private Handler handler;
        private Java.Lang.Runnable runable;
        /// <summary>
        /// True between OnResume and OnPause; the timer keeps ticking while paused but skips all
        /// its work.
        /// </summary>
        private bool isAlive;

        /// <summary>
        /// InitView runs before InitBroker so that recycler and its adapter already exist for the
        /// handlers subscribed there, and InitTimer runs after both because its ticks call into
        /// rowBroker and the views.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (!IsPeerID())
            {
                Finish();
                return;
            }

            InitView();

            if (!InitBroker())
            {
                Finish();
                return;
            }

            InitTimer();

            SetTitle();
        }

        /// <summary>
        /// Only a single-permission result that was granted resumes the action that asked for it:
        /// audio opens the recorder and file storage opens the file picker. Denials and other codes
        /// just reach the base call.
        /// </summary>
        public override void OnRequestPermissionsResult
            (int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if (grantResults.Length == 1 && grantResults[0] == Permission.Granted)
            {
                if (requestCode == BottomView.requestAudioPermissonCode)
                {
                    if (bottomView != null)
                    {
                        bottomView.ShowRecordAudio();
                    }
                }
                else if (requestCode == BottomView.requestFilePermissonCode)
                {
                    if (bottomView != null)
                    {
                        bottomView.PickExternalStroageFile();
                    }
                }
            }

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// The broker is resumed on every return to the foreground, including the first one after
        /// OnCreate; rowBroker is null here once ClearBroker has run.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            isAlive = true;

            if (rowBroker != null)
            {
                rowBroker.Resume();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();

            isAlive = false;
        }

        /// <summary>
        /// The title is the profile followed by the ID in parentheses, so profile A with ID 42
        /// gives "A (42)".
        /// </summary>
        private void SetTitle()
        {
            var peerBroker = PeerBrokerManager.GetInstance().Get();
            if (peerBroker == null)
            {
                return;
            }
            var peer = peerBroker.Find(GetPeerID());
            Title = $"{peer.Profile} ({peer.PeerID})";
        }

        /*util*/
        private string GetPeerID()
        {
            return Intent.GetStringExtra("peer");
        }

        /// <summary>
        /// The ToolbarView callback gets the new auto-remove setting. Turning it on calls
        /// ResetExpired before every row is redrawn, and either way a toast confirms the change.
        /// The toolbar then becomes the support action bar, whose home button shows the add
        /// drawable and closes the activity through OnOptionsItemSelected.
        /// </summary>
        private ToolbarView CreateToolBar()
        {
            var toolBar = new ToolbarView
                (this, GetPeerID(), (enable)=> {

                    if (enable)
                    {
                        rowBroker.ResetExpired();
                    }
                    
                    (recycler?.GetAdapter() as RowItemAdapter)?.UpdateAll();
                    Toast.MakeText
                        (this, enable ? "On auto remove" : "Off auto remove" , ToastLength.Short).Show();

                });
            toolBar.SetTitleTextColor(Color.White);
            toolBar.SetSubtitleTextColor(Color.White);

            SetSupportActionBar(toolBar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(false);
            SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.add);

            return toolBar;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// False only for a missing or empty extra; any other string, including whitespace, passes.
        /// </summary>
        private bool IsPeerID()
        {
            string peerID = Intent.GetStringExtra("peer");
            if (peerID == null || peerID != null && peerID == string.Empty)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false when the manager has no broker for this peer, leaving no handlers
        /// attached. ClearBroker must remove the same nine handlers, or the broker keeps references
        /// to this activity after it is destroyed.
        /// </summary>
        private bool InitBroker()
        {
            rowBroker = RowBrokerManager.GetInstance().Get
                (GetPeerID());
            if (rowBroker == null)
            {
                return false;
            }
            rowBroker.SetEvent += SetEvent;
            rowBroker.AddBulkEvent += AddBulkEvent;
            rowBroker.AddEvent += AddEvent;
            rowBroker.UpdateEvent += UpdateEvent;
            rowBroker.RemoveEvent += RemoveEvent;
            rowBroker.CompressEvent += CompressEvent;
            rowBroker.TransferEvent += TransferEvent;
            rowBroker.ErrorEvent += ErrorEvent;
            rowBroker.UserActionEvent += UserActionEvent;
            return true;
        }

        /// <summary>
        /// Builds a new RemoverSaver on each call, so the per-peer auto-remove setting is read
        /// again at every purge tick rather than cached.
        /// </summary>
        private bool IsEnabledRemover()
        {
            return new RemoverSaver(this, GetPeerID()).GetValue();
        }

        /// <summary>
        /// The runnable reschedules itself before doing any work, so the early return while paused
        /// still keeps the loop alive. The captured count only advances on alive ticks, and both
        /// tests see the same value: count 0 shows a toast and runs a purge, 10 and 20 only toast,
        /// and 300 does both again. That gives about every 10 s and every 5 minutes of foreground
        /// time, and the purge passes 86400000, the number of milliseconds in a day.
        /// </summary>
        private void InitTimer()
        {
            handler = new Handler();
            int count = 0;
            runable = new Java.Lang.Runnable(() => {

                // A null handler or runable means ClearTimer has run, so the loop ends here
                // without posting again.
                if(handler == null)
                {
                    return;
                }

                if(runable == null)
                {
                    return;
                }

                handler.PostDelayed(runable, 1000);

                if (!isAlive)
                {
                    return;
                }

                AdjustOfflineView();

                if (count % 10 == 0)
                {
                    ToastNewRowOnOthers();
                }
                
                if (count++ % 300 == 0)
                {
                    if (IsEnabledRemover())
                    {
                        rowBroker?.RemoveExpired(86400000);
                    }

                    (recycler?.GetAdapter() as RowItemAdapter)?.UpdateTimer();
                }

            }) ;
            // On this first synchronous call isAlive is still false because OnResume has not yet
            // run, so it only schedules the next tick; real work starts one second later with
            // count at 0.
            runable.Run();
        }

        /// <summary>
        /// The first call only records a checkpoint. Each later call asks every other peer's broker
        /// for its inbound completed rows since the checkpoint and builds one toast listing only
        /// the peers with a non-zero count, then moves the checkpoint to now. For example, peers B
        /// with 2 rows and C with 0 give "New message received" followed by "B : 2".
        /// </summary>
        private void ToastNewRowOnOthers()
        {
            if(newRowCheckPointTime == 0)
            {
                newRowCheckPointTime = TimeStamp.GetInstance().Current();
                return;
            }

            // Returning here leaves the checkpoint unchanged, so the next successful check covers
            // the whole gap.
            var peerBroker = PeerBrokerManager.GetInstance().Get();
            if (peerBroker == null)
            {
                return;
            }

            PeerList peers = peerBroker.GetList();

            string message = string.Empty;
            bool first = true;

            foreach (Peer peer in peers)
            {
                // The open peer's rows already appear in the list, so it is left out of the toast.
                if(GetPeerID() == peer.PeerID)
                {
                    continue;
                }

                int newRowCount = RowBrokerManager.GetInstance().Get
                    (peer.PeerID).GetInBoundCompleted(newRowCheckPointTime).Count;

                if(newRowCount != 0)
                {
                    if (first)
                    {
                        message = "New message received\n";
                        message += peer.Profile + " : " + newRowCount;
                    }
                    else
                    {
                        message += "\n" + peer.Profile + " : " + newRowCount;
                    }
                    first = false;
                }
            }

            if(message != string.Empty)
            {
                Toast.MakeText(this, message, ToastLength.Short).Show();
            }
                
            newRowCheckPointTime = TimeStamp.GetInstance().Current();
        }

        /// <summary>
        /// Runs on every alive tick, so the bottom bar follows connectivity changes within about a
        /// second.
        /// </summary>
        private void AdjustOfflineView()
        {
            if(bottomView == null)
            {
                return;
            }
            if (ConnectivityProvider.GetInstance().IsOnline(this))
            {
                bottomView.SetOnline();
                return;
            }
            bottomView.SetOffline();
        }

        /// <summary>
        /// If the user is at the newest row, or nothing is visible, the list jumps to position 0 so
        /// the new row shows. Otherwise the position is left alone and the scroll-to-bottom button
        /// appears, so the view is not pulled away from what is being read.
        /// </summary>
        private void AdjustScrollOnAdded()
        {
            var manager 
                = recycler?.GetLayoutManager() as LinearLayoutManager;

            if(manager == null)
            {
                return;
            }

            int pos = manager.FindFirstVisibleItemPosition();

            if (pos == RecyclerView.NoPosition || pos == 0)
            {
                recycler.ScrollToPosition(0);
                return;
            }

            if(scrollToBottom != null)
            {
                scrollToBottom.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Replaces the adapter's rows wholesale and, unlike the add events, leaves scrolling
        /// untouched.
        /// </summary>
        private void SetEvent(List<Row> rowList)
        {
            RunOnUiThread(() => {
                (recycler?.GetAdapter() as RowItemAdapter)?.Set(rowList);
            });
        }

        private void AddBulkEvent(List<Row> rowList)
        {
            RunOnUiThread(() => {
                (recycler?.GetAdapter() as RowItemAdapter)?.AddBulk(rowList);
                AdjustScrollOnAdded();
            });
        }

        /// <summary>
        /// Only AloneAck and AloneSyn produce a toast; the contents are not shown and any other
        /// action is ignored.
        /// </summary>
        private void UserActionEvent(string contents, RowActionType.ActionEnum action)
        {
            RunOnUiThread(() => {
                if(action == RowActionType.ActionEnum.AloneAck)
                {
                    Toast.MakeText(this, "Friend's message removed", ToastLength.Short).Show();
                }
                else if(action == RowActionType.ActionEnum.AloneSyn)
                {
                    Toast.MakeText(this, "Your friend removed a message", ToastLength.Short).Show();
                }
            });
        }

        /// <summary>
        /// The adapter receives the row before AdjustScrollOnAdded checks the position, so the jump
        /// to 0 brings the new row into view.
        /// </summary>
        private void AddEvent(Row row)
        {
            RunOnUiThread(()=> {
                (recycler?.GetAdapter() as RowItemAdapter)?.Add(row, true);
                AdjustScrollOnAdded();
            });
        }

        private void UpdateEvent(Row row)
        {
            RunOnUiThread(() => {
                (recycler.GetAdapter() as RowItemAdapter)?.Update(row);
            });
        }

        private void RemoveEvent(Row row)
        {
            RunOnUiThread(() => {
                (recycler.GetAdapter() as RowItemAdapter)?.Remove(row);
            });
        }

        /// <summary>
        /// percent goes to the adapter unchanged; its scale is whatever the broker sends.
        /// </summary>
        private void CompressEvent(Row row, float percent)
        {
            RunOnUiThread(() => {
                (recycler.GetAdapter() as RowItemAdapter)?.UpdateCompress(row, percent);
            });
        }

        private void TransferEvent(Row row , float percent)
        {
            RunOnUiThread(() => {
                (recycler.GetAdapter() as RowItemAdapter)?.UpdateTransfer(row, percent);
            });
        }

        /// <summary>
        /// Broker errors may arrive off the UI thread, so the toast is shown through RunOnUiThread.
        /// </summary>
        private void ErrorEvent(int code)
        {
            RunOnUiThread(() => {
                Toast.MakeText(this, "Critical error : " + code, ToastLength.Short).Show();
            });
        }

        /// <summary>
        /// Starts hidden; a click hides it again and animates to position 0, which is the newest
        /// row in the reversed list.
        /// </summary>
        private ScollToBottomView CreateScrollToBottom()
        {
            scrollToBottom = new ScollToBottomView(this)
            {
                Visibility = ViewStates.Gone
            };

            scrollToBottom.Click += (sender, e) => {
                scrollToBottom.Visibility = ViewStates.Gone;
                if(recycler != null)
                {
                    recycler.SmoothScrollToPosition(0);
                }
            };

            return scrollToBottom;
        }

        /// <summary>
        /// The recycler and the button share one FrameLayout, so the button floats over the list;
        /// added second, it is drawn on top. LinearLayout params are used because InitView adds
        /// this frame to a vertical LinearLayout, and the bottom padding is 3 units run through
        /// PXConvertor.
        /// </summary>
        private FrameLayout CreateBody()
        {
            bodyLayout = new FrameLayout(this);
            var layoutParam = new LinearLayout.LayoutParams
                (
                LinearLayout.LayoutParams.MatchParent,
                LinearLayout.LayoutParams.MatchParent
                );
            bodyLayout.LayoutParameters = layoutParam;

            bodyLayout.SetPadding(0, 0, 0, PXConvertor.GetInstance().ToPX(3));

            bodyLayout.SetBackgroundColor(new Color(233, 233, 233));
            bodyLayout.AddView(CreateRecycler());
            bodyLayout.AddView(CreateScrollToBottom());
            return bodyLayout;
        }

        /// <summary>
        /// The system bar background flag and navigation bar colour are applied only on Lollipop
        /// and later, where those calls exist; the decor background colour is set on every version.
        /// </summary>
        private void InitWindowView()
        {
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Lollipop)
            {
                Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                Window.SetNavigationBarColor(Color.ParseColor("#333333"));
            }
            Window.DecorView.SetBackgroundColor(Color.ParseColor("#333333"));

        }

        /// <summary>
        /// The root stacks a weighted frame over the bottom bar; the frame holds the toolbar and
        /// body with the overlay layered above them. CreateOverlay must run before CreateBottom,
        /// because BottomView is handed overlayView.
        /// </summary>
        private void InitView()
        {
            InitWindowView();

            LinearLayout body = new LinearLayout(this)
            {
                Orientation = Orientation.Vertical
            };
            body.AddView(CreateToolBar());
            body.AddView(CreateBody());

            FrameLayout frameLayout = new FrameLayout(this);
            frameLayout.AddView(body);
            frameLayout.AddView(CreateOverlay());

            LinearLayout root = new LinearLayout(this)
            {
                Orientation = Orientation.Vertical
            };
            LinearLayout.LayoutParams pFrame 
                = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
            // Weight 1 gives the frame all the height the bottom bar leaves, which keeps the input
            // bar pinned to the bottom of the screen.
            pFrame.Weight = 1;
            frameLayout.LayoutParameters = pFrame;
            root.AddView(frameLayout);

            root.AddView(CreateBottom());

            SetContentView(root);            
        }

        private View CreateOverlay()
        {
            overlayView = new View(this);
            FrameLayout.LayoutParams pOverlay
                = new FrameLayout.LayoutParams
                (FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent);
            overlayView.LayoutParameters = pOverlay;
            overlayView.Visibility = ViewStates.Gone;
            overlayView.Clickable = true;
            // Alpha 230 out of 255 makes the overlay almost opaque black.
            overlayView.SetBackgroundColor(new Color(0, 0, 0, 230));
            return overlayView;

        }

        /// <summary>
        /// The text callback toasts instead of sending when the broker is not writable; the URI
        /// callback hands picked content to Upload, which makes the same check itself.
        /// </summary>
        private BottomView CreateBottom()
        {
            bottomView = new BottomView
                (
                this, overlayView,
                (text) => {

                    if (!rowBroker.Writable())
                    {
                        Toast.MakeText(this, "Unable to connect to your friend", ToastLength.Short).Show();
                        return;
                    }

                    rowBroker.Text(text);
                },
                (uri) => {
                    Upload(uri);
                }
                );

            return bottomView;
        }

        /// <summary>
        /// Back first closes an active bottom panel; only when none is active does it leave the
        /// activity.
        /// </summary>
        public override void OnBackPressed()
        {
            if(bottomView != null)
            {
                if (bottomView.IsActive())
                {
                    bottomView.Deactivate();
                    return;
                }
            }
            
            base.OnBackPressed();
        }

        /// <summary>
        /// With ReverseLayout, adapter position 0 is drawn at the bottom, which is why every path
        /// to the newest row here uses 0; the listener hides the scroll-to-bottom button once that
        /// end is reached.
        /// </summary>
        private RecyclerView CreateRecycler()
        {
            recycler = new RecyclerView(this);
            recycler.SetAdapter(new RowItemAdapter(this));
            recycler.SetBackgroundColor(new Color(233, 233, 233));
            var layoutManager = new LinearLayoutManager(this)
            {
                ReverseLayout = true
            };

            recycler.SetLayoutManager(layoutManager);

            recycler.AddOnScrollListener(new ScrollListener(()=> {
                if(scrollToBottom != null)
                {
                    scrollToBottom.Visibility = ViewStates.Gone;
                }
            }));

            return recycler;
        }
        
        /// <summary>
        /// For photo and video results the target URI comes from the CaptureUri and RecordVideoUri
        /// singletons rather than from data, and is cleared after use even when it is null; results
        /// that are not Ok leave those singletons as they are.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if(requestCode == takePhotoCode && resultCode == Result.Ok)
            {
                var uri = CaptureUri.GetInstance().Get();
                if(uri != null)
                {
                    Upload(uri);
                }
                CaptureUri.GetInstance().Clear();
            }
            else if(requestCode == recordVideoCode && resultCode == Result.Ok)
            {
                var uri = RecordVideoUri.GetInstance().Get();
                if (uri != null)
                {
                    Upload(uri);
                }
                RecordVideoUri.GetInstance().Clear();
            }
            else if(requestCode == PrivateActivity.pickFileCode && resultCode == Result.Ok)
            {
                // A multiple selection arrives in ClipData on KitKat and later; at most three
                // items are uploaded, so picking five shows a toast and sends the first three.
                // Otherwise the single URI in Data is used.
                if(data.ClipData != null && Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Kitkat)
                {
                    if (data.ClipData.ItemCount > 3)
                    {
                        Toast.MakeText(this,
                            "Sorry can't send more than " + 3 + " files at once", ToastLength.Short).Show();
                    }
                    for (int i = 0; i < data.ClipData.ItemCount && i < 3; i++)
                    {
                        var uri = data.ClipData.GetItemAt(i).Uri;
                        if (uri != null)
                        {
                            Upload(uri);
                        }
                    }
                }
                else
                {
                    var uri = data.Data;
                    if(uri != null)
                    {
                        Upload(uri);
                    }
                }
            }
        }

        /// <summary>
        /// The broker must be writable first. URIs without a local real path go to
        /// UploadRemoteContents, while local ones get a FileMeta that is validated and size-checked
        /// before the broker uploads the resolved file path; invalid metadata returns without any
        /// message.
        /// </summary>
        private void Upload(Android.Net.Uri uri)
        {
            if (!rowBroker.Writable())
            {
                Toast.MakeText(this, "Sorry can't connect to your friend", ToastLength.Short).Show();
                return;
            }

            if (IsRemoteContents(uri))
            {
                UploadRemoteContents(uri);
                return;
            }


            FileMeta meta = FileMetaCreator.GetInstance().ConvertFromUri(uri, null);

            if (!meta.IsValid())
            {
                return;
            }

            if (IsOverSize(meta))
            {
                return;
            }

            RealPath real = new RealPath(uri);

            rowBroker.Upload(real.Path, meta);
        }

        /// <summary>
        /// Videos may be up to 100 MiB (104857600 bytes) and everything else up to 10 MiB (10485760
        /// bytes). A file of exactly the limit passes because the test is strictly greater, and
        /// each rejection shows its own toast.
        /// </summary>
        private bool IsOverSize(FileMeta meta)
        {
            if(meta.Format == Row.FormatEnum.Video)
            {
                if (meta.Size > 100 * 1024 * 1024)
                {
                    Toast.MakeText(this, "Sorry can't send video files over 100MB", ToastLength.Short).Show();
                    return true;
                }
            }
            else
            {
                if (meta.Size > 10 * 1024 * 1024)
                {
                    Toast.MakeText(this, "Sorry can't send files over 10MB", ToastLength.Short).Show();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Copies the content to a new local file named by a fresh GUID at the upload source
        /// location, then repeats the validation and size checks on the copy, taking the format
        /// from the original URI. As an async void method, Upload cannot await it, so control
        /// returns before the copy finishes.
        /// </summary>
        private async void UploadRemoteContents(Android.Net.Uri uri)
        {
            // OnDestroy clears rowBroker while the copy may still run, so the broker is kept here.
            var broker = rowBroker;
            var fileName = string.Format("{0}", Guid.NewGuid());
            Android.Net.Uri dstUri = Android.Net.Uri.Parse
                    ("file://" + new TransferFileUri(fileName).UploadSource());

            RemoteToLocal save = new RemoteToLocal(uri, dstUri);

            if (!await save.Save())
            {
                return;
            }
            

            FileMeta meta = FileMetaCreator.GetInstance().ConvertFromUri(dstUri, new FileFormat(uri));

            if (!meta.IsValid())
            {
                return;
            }

            if (IsOverSize(meta))
            {
                return;
            }

            RealPath real = new RealPath(dstUri);

            broker.Upload(real.Path, meta);
        }

        /// <summary>
        /// Remote here means RealPath cannot map the URI to a local file, which it signals with a
        /// null GetUri.
        /// </summary>
        private bool IsRemoteContents(Android.Net.Uri uri)
        {
            RealPath realPath = new RealPath(uri);

            if(realPath.GetUri() == null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stopping the timer and detaching the broker handlers leaves the handler and the
        /// manager-held broker with no path back into this activity; Glide's memory cache is then
        /// cleared.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            ClearTimer();
            ClearBroker();

            Com.Bumptech.Glide.Glide.Get(this).ClearMemory();

        }

        /// <summary>
        /// Nulling both fields also stops a tick that is already running from posting again,
        /// through the checks at the top of the runnable.
        /// </summary>
        private void ClearTimer()
        {
            if (handler != null && runable != null)
            {
                handler.RemoveCallbacks(runable);
            }
            
            handler = null;
            runable = null;
        }

        /// <summary>
        /// Returns early when InitBroker never found a broker; otherwise it removes the nine
        /// handlers that InitBroker added.
        /// </summary>
        private void ClearBroker()
        {
            if(rowBroker == null)
            {
                return;
            }

            rowBroker.SetEvent -= SetEvent;
            rowBroker.AddBulkEvent -= AddBulkEvent;
            rowBroker.AddEvent -= AddEvent;
            rowBroker.UpdateEvent -= UpdateEvent;
            rowBroker.RemoveEvent -= RemoveEvent;
            rowBroker.CompressEvent -= CompressEvent;
            rowBroker.TransferEvent -= TransferEvent;
            rowBroker.ErrorEvent -= ErrorEvent;
            rowBroker.UserActionEvent -= UserActionEvent;

            rowBroker = null;
        }
    }
}
