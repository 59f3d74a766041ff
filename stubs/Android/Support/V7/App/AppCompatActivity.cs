// Stand-in for Android.Support.V7.App: AppCompatActivity with its support action bar (the Toolbar the
// activity sets; the app's AppCompat theme has no bar of its own), and the support AlertDialog with its Builder.
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.Support.V7.App
{
    public partial class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        private ActionBar supportActionBar;

        /// <summary>AppCompat themes have no framework action bar.</summary>
        public override Android.App.ActionBar ActionBar => null;

        public ActionBar SupportActionBar => supportActionBar;

        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            supportActionBar = toolbar == null ? null : new ActionBar(this, toolbar);
            supportActionBar?.ShowTitle();
        }

        internal override void OnTitleChanged(string title) => supportActionBar?.ShowTitle();
    }

    /// <summary>The action bar that a Toolbar of the activity's views acts as: it shows the title, its Home acts as up.</summary>
    public partial class ActionBar : Java.Lang.Object
    {
        private readonly Activity activity;
        private readonly Android.Support.V7.Widget.Toolbar toolbar;

        internal ActionBar(Activity activity, Android.Support.V7.Widget.Toolbar toolbar)
        {
            this.activity = activity;
            this.toolbar = toolbar;
        }

        public string Title => activity.Title;

        public bool IsShowing => toolbar.Visibility == ViewStates.Visible;

        /// <summary>The Home button acts as up (the host's `up`).</summary>
        public bool HomeAsUp { get; private set; }

        internal void ShowTitle() => toolbar.Title = Title;

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;

        public void SetDisplayShowHomeEnabled(bool showHome) { }

        public void SetHomeAsUpIndicator(int resId) { }
    }

    public partial class AlertDialog : Dialog
    {
        internal readonly AlertParams Alert = new AlertParams();

        protected AlertDialog(Context context) : base(context) { }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Alert.Install(this);
        }

        public partial class Builder : Java.Lang.Object
        {
            private readonly AlertDialog dialog;

            public Builder(Context context)
            {
                dialog = new AlertDialog(context);
            }

            public Builder SetMessage(string message)
            {
                dialog.Alert.Message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Alert.PositiveText = text;
                dialog.Alert.PositiveHandler = handler;
                return this;
            }

            public Builder SetOnKeyListener(IDialogInterfaceOnKeyListener listener)
            {
                dialog.Alert.KeyListener = listener;
                return this;
            }

            public AlertDialog Create() => dialog;

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }
}
