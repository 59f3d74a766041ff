/*
 * Shows the intro screen (a logo above a start button) and creates a new user ID when the button
 * is tapped. CreateUser generates a candidate ID, reads LoggedBroker to check whether it is free,
 * and claims it there. Register then writes the ID through UidBroker, stores the Firebase instance
 * ID token through TokenBroker, saves the user locally and initialises PeerBrokerManager. A
 * UserDialog, and optionally a ShareDialog, follow; dismissing them finishes with Result.Ok. The
 * Orientation and ScreenSize config changes are declared handled, so rotating does not recreate
 * the activity and reset its fields.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Firebase.Iid;
using Ghost.Droid.Dialog;
using Ghost.Droid.Util;
using Ghost.Shared.Core;
using Ghost.Shared.Util;
using static Android.Support.V7.App.AlertDialog;

namespace Ghost.Droid.Intro
{
    [Activity(Theme = "@style/DefaultTheme", Label = "InitialActivity", ConfigurationChanges = (ConfigChanges.Orientation | ConfigChanges.ScreenSize))]
    public class InitialActivity : AppCompatActivity
    {
        /// <summary>
        /// Counts CreateUser calls across retries and is never reset. Calls one to four proceed,
        /// and the fifth shows the cancel dialog, so at most four candidate IDs are tried.
        /// </summary>
        private int retryCount = 0;
        /// <summary>
        /// Set while creation runs, so taps meanwhile only show a wait message; a failed
        /// registration clears it so the user can try again.
        /// </summary>
        private bool createFlag = false;

        protected override void OnCreate (Bundle savedInstanceState)
        {
            base.OnCreate (savedInstanceState);

            InitView ();
        }

        private bool IsOnLine ()
        {
            return ConnectivityProvider.GetInstance ().IsOnline (this);
        }

        private void DialogOnOffline ()
        {
            new Builder (this)
                .SetMessage ("Network is not available")
                .SetPositiveButton ("OK", (sender, e) =>
                {
                })
                .Show ();
        }

        /// <summary>
        /// Both the Back key and OK close the activity with Canceled, so the caller sees that ID
        /// creation did not complete.
        /// </summary>
        private void DialogOnCancelled()
        {
            var builder = new Builder (this);
            builder.SetOnKeyListener (new BackPressedKeyListener (() => {
                SetResult (Result.Canceled);
                Finish();
            }));
            builder.SetMessage ("Sorry can't connect to server")
            .SetPositiveButton ("OK", (sender, e) =>
            {
                SetResult (Result.Canceled);
                Finish ();
            })
            .Show ();
        }

        private void InitView ()
        {
            InitWindowView ();
            var layout_vertical = new LinearLayout (this);
            layout_vertical.Orientation = Orientation.Vertical;
            var params_vertical = new LinearLayout.LayoutParams (LinearLayout.LayoutParams.MatchParent,
                LinearLayout.LayoutParams.MatchParent);
            layout_vertical.LayoutParameters = params_vertical;
            // The bottom padding, converted to pixels by PXConvertor, lifts the start button above
            // the screen's lower edge.
            layout_vertical.SetPadding (0, 0, 0, PXConvertor.GetInstance().ToPX(70));
            layout_vertical.AddView (CreateLogo ());
            layout_vertical.AddView (CreateStart ());
            SetContentView (layout_vertical);
            // The result starts as Canceled, so leaving this screen any way other than a finished
            // registration reports cancellation.
            SetResult (Result.Canceled);
        }

        private ImageView CreateLogo ()
        {
            var logo = new ImageView (this);
            logo.SetImageResource (Resource.Drawable.logo);
            // Zero height with weight 1 lets the logo take all the vertical space left over by the
            // start button, whose weight is 0.
            var logoParam = new LinearLayout.LayoutParams (LinearLayout.LayoutParams.WrapContent, 0);
            logoParam.Gravity = GravityFlags.Center;
            logoParam.Weight = 1.0f;
            logo.LayoutParameters = logoParam;
            return logo;
        }

        private ImageButton CreateStart ()
        {
            var startButton = new ImageButton (this);
            startButton.Click += (object sender, EventArgs e) =>
            {
                if (createFlag)
                {
                    Toast.MakeText (this, "Please wait while your ID is being created", ToastLength.Short).Show ();
                    return;
                }
                Toast.MakeText (this, "Creating your ID", ToastLength.Short).Show ();
                // The offline check comes after the flag test and before the flag is set. An
                // offline tap therefore leaves createFlag false and can be retried.
                if (!IsOnLine ())
                {
                    DialogOnOffline ();
                    return;
                }
                createFlag = true;
                CreateUser ();
            };
            startButton.SetImageResource (Resource.Drawable.start_button);
            startButton.SetBackgroundColor (Android.Graphics.Color.Transparent);
            var startParams = new LinearLayout.LayoutParams (LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            startButton.LayoutParameters = startParams;
            startParams.Gravity = GravityFlags.Bottom | GravityFlags.CenterHorizontal;
            startParams.Weight = 0f;
            return startButton;
        }

        private void InitWindowView ()
        {
            this.RequestWindowFeature (WindowFeatures.NoTitle);
            this.Window.DecorView.SetBackgroundColor (new Android.Graphics.Color (51, 51, 51));
        }

        private void Register (string user)
        {
            // Each failed step clears createFlag and shows a numbered error so the button works
            // again. Code 0 means the UID write failed and code 1 means the token write failed.
            new UidBroker().Write (user, (success) =>
            {
                if (!success)
                {
                    createFlag = false;
                    new Builder (this)
                        .SetMessage ("System error : code 0")
                        .SetPositiveButton ("OK", (sender, e) =>
                        {
                        })
                        .Show ();
                }
                else
                {
                    // Inside Task.Run the current instance ID token is read and written for this
                    // user. Only after that write succeeds is the user saved locally, the peer
                    // manager initialised and the user dialog shown.
                    System.Threading.Tasks.Task.Run (() =>
                    {
                        // Request instance ID token
                        var token = FirebaseInstanceId.Instance.Token;
                        new TokenBroker().Write(user, token, tokenSuccess =>
                        {
                            if (!tokenSuccess)
                            {
                                createFlag = false;
                                new Builder(this)
                                    .SetMessage("System error : code 1")
                                    .SetPositiveButton("OK", (sender, e) => { })
                                    .Show();
                            }
                            else
                            {
                                new UserSaver(this).PutUser(user);
                                PeerBrokerManager.GetInstance().Init(user);
                                DialogUser(user);
                            }
                        });
                    });
                }
            });
        }

        /// <summary>
        /// selectShare tells the dismiss handler whether sharing took over. Choosing share opens
        /// ShareDialog and dismisses this dialog without finishing, leaving ShareDialog's own
        /// dismiss to finish with Ok.
        /// </summary>
        private void DialogUser (string user)
        {
            UserDialog dialog = null;
            var selectShare = false;
            dialog = new UserDialog (user, this, () =>
            {
                selectShare = true;
                DialogShare (user);
                dialog.Dismiss ();
            });
            dialog.Show ();
            dialog.SetOnDismissListener (new DismissListener (() =>
            {
                if (!selectShare)
                {
                    SetResult (Result.Ok);
                    Finish ();
                }
            }));
        }

        private void DialogShare (string user)
        {
            var dialog = new ShareDialog (user, this);
            dialog.Show ();
            dialog.SetOnDismissListener (new DismissListener (() =>
            {
                SetResult (Result.Ok);
                Finish ();
            }));
        }

        private class BackPressedKeyListener : Java.Lang.Object, IDialogInterfaceOnKeyListener
        {
            private readonly Action pressedEvent;

            public BackPressedKeyListener(Action pressedEvent)
            {
                this.pressedEvent = pressedEvent;
            }

            /// <summary>
            /// Returns true for every key, so the dialog consumes all key events and only Back runs
            /// the action.
            /// </summary>
            public bool OnKey(IDialogInterface dialog, [GeneratedEnum] Keycode keyCode, KeyEvent e)
            {
                if(keyCode == Keycode.Back)
                    pressedEvent?.Invoke();
                return true;
            }
        }

        private class DismissListener : Java.Lang.Object, IDialogInterfaceOnDismissListener
        {
            private readonly Action dismissEvent;

            public DismissListener(Action dismissEvent)
            {
                this.dismissEvent = dismissEvent;
            }

            public void OnDismiss(IDialogInterface dialog)
            {
                dismissEvent?.Invoke();
            }
        }

        /// <summary>
        /// A candidate is free when LoggedBroker reads null or an empty string for it, and it is
        /// then claimed with Write. A taken ID or a failed claim retries with a fresh candidate,
        /// counted by retryCount. A read error shows the cancel dialog at once.
        /// </summary>
        private void CreateUser ()
        {
            retryCount++;
            if (retryCount > 4)
            {
                DialogOnCancelled ();
                return;
            }
            var user = new UserCreator ().Create ();
            var broker = new LoggedBroker ();
            broker.Read (user, (logged) =>
             {
                 if (logged is null ||
                     (logged != null && logged == String.Empty)
                 )
                 {
                     broker.Write (user, (success) =>
                     {
                         if (success)
                             Register (user);
                         else
                             CreateUser ();
                     });
                 }
                 else
                 {
                     CreateUser ();
                 }
             }, (error) =>
             {
                 DialogOnCancelled ();
             });
        }
    }
}
