// Stand-in for Android.Support.V7.App: AppCompatActivity with its support action bar (the Toolbar the
// activity sets; the app's AppCompat theme has no bar of its own), and the support AlertDialog with its Builder.
using System;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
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

    public partial class ActionBar : Java.Lang.Object
    {
        private readonly Activity activity;
        private readonly Android.Support.V7.Widget.Toolbar toolbar;
        private string title;

        internal ActionBar(Activity activity, Android.Support.V7.Widget.Toolbar toolbar)
        {
            this.activity = activity;
            this.toolbar = toolbar;
        }

        public string Title
        {
            get => title ?? activity.Title;
            set
            {
                title = value;
                ShowTitle();
            }
        }

        public string Subtitle { get; set; }

        public bool IsShowing { get; private set; } = true;

        /// <summary>The Home button acts as up (the host's `up`).</summary>
        public bool HomeAsUp { get; private set; }

        internal void ShowTitle()
        {
            if (toolbar != null)
                toolbar.Title = Title;
        }

        public void Show() => IsShowing = true;

        public void Hide() => IsShowing = false;

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;

        public void SetDisplayShowHomeEnabled(bool showHome) { }

        public void SetDisplayShowTitleEnabled(bool showTitle) { }

        public void SetHomeAsUpIndicator(int resId) { }

        public void SetHomeAsUpIndicator(Drawable indicator) { }

        public void SetBackgroundDrawable(Drawable drawable) { }
    }

    public partial class AlertDialog : Dialog
    {
        internal readonly AlertParams Alert = new AlertParams();

        protected AlertDialog(Context context) : base(context) { }

        protected AlertDialog(Context context, int themeResId) : base(context) { }

        public void SetView(View view) => Alert.View = view;

        public void SetMessage(string message) => Alert.Message = message;

        public void SetTitle(string title) => Alert.Title = title;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Alert.Install(this);
        }

        public partial class Builder : Java.Lang.Object
        {
            private readonly Context context;
            private readonly AlertParams alert = new AlertParams();

            public Builder(Context context)
            {
                this.context = context;
            }

            public Builder(Context context, int themeResId) : this(context) { }

            public Context Context => context;

            public Builder SetTitle(string title)
            {
                alert.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                alert.Message = message;
                return this;
            }

            public Builder SetView(View view)
            {
                alert.View = view;
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                alert.Cancelable = cancelable;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                alert.Buttons[DialogInterface.ButtonPositive] = (text, handler);
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                alert.Buttons[DialogInterface.ButtonNegative] = (text, handler);
                return this;
            }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                alert.Buttons[DialogInterface.ButtonNeutral] = (text, handler);
                return this;
            }

            public Builder SetOnKeyListener(IDialogInterfaceOnKeyListener listener)
            {
                alert.KeyListener = listener;
                return this;
            }

            public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener listener)
            {
                alert.DismissListener = listener;
                return this;
            }

            public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener listener)
            {
                alert.CancelListener = listener;
                return this;
            }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(context);
                Android.App.AlertDialog.Builder.Copy(alert, dialog.Alert);
                alert.Apply(dialog);
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}
