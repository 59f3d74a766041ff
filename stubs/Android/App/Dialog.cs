// Stand-in for Android.App.Dialog and AlertDialog. A shown dialog is kept in Stubs.Device.Dialogs
// (over its activity) with its window, where the host prints and taps it.
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public partial class Dialog : Java.Lang.Object, IDialogInterface
    {
        private readonly Context context;
        private Window window;
        private bool created;
        private IDialogInterfaceOnDismissListener dismissListener;
        private IDialogInterfaceOnKeyListener keyListener;

        public Dialog(Context context)
        {
            this.context = context;
        }

        public Context Context => context;

        public Activity OwnerActivity => context as Activity;

        public Window Window => window ??= new Window(context);

        public bool IsShowing { get; private set; }

        public bool Cancelable { get; private set; } = true;

        public void SetContentView(View view) => Window.SetContentView(view);

        public void SetCanceledOnTouchOutside(bool cancel)
        {
            if (cancel)
                Cancelable = true;
        }

        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => dismissListener = listener;

        public void SetOnKeyListener(IDialogInterfaceOnKeyListener listener) => keyListener = listener;

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        public virtual void Show()
        {
            if (IsShowing)
                return;
            if (!created)
            {
                created = true;
                OnCreate(null);
            }
            IsShowing = true;
            Stubs.Device.Dialogs.Add(this);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing)
                return;
            Remove();
            // Android sends the dismiss to its listener as a message.
            Looper.MainLooper.Enqueue(() => dismissListener?.OnDismiss(this), 0, this);
        }

        public virtual void Cancel() => Dismiss();

        public virtual void OnBackPressed()
        {
            if (Cancelable)
                Cancel();
        }

        /// <summary>A key pressed while the dialog is in front: its key listener first, then Back cancels.</summary>
        internal bool DispatchKey(KeyEventActions action, Keycode code)
        {
            if (keyListener != null && keyListener.OnKey(this, code, new KeyEvent(action, code)))
                return true;
            if (code == Keycode.Back && action == KeyEventActions.Up)
            {
                OnBackPressed();
                return true;
            }
            return false;
        }

        /// <summary>Takes the dialog off the screen without its listener (also as its activity goes).</summary>
        internal void Remove()
        {
            IsShowing = false;
            Stubs.Device.Dialogs.Remove(this);
        }
    }

    /// <summary>What an alert dialog holds (message, a view, its OK button, a key listener), laid out on create.</summary>
    internal sealed partial class AlertParams
    {
        public string Message;
        public View View;
        public string PositiveText;
        public EventHandler<DialogClickEventArgs> PositiveHandler;
        public IDialogInterfaceOnKeyListener KeyListener;

        /// <summary>Lays the parts out in the dialog: message, view, then the button, which dismisses the dialog after its handler.</summary>
        public void Install(Dialog dialog)
        {
            var context = dialog.Context;
            var layout = new LinearLayout(context) { Orientation = Orientation.Vertical };
            if (Message != null)
                layout.AddView(new TextView(context) { Text = Message });
            if (View != null)
                layout.AddView(View);
            if (PositiveText != null)
            {
                var bar = new LinearLayout(context) { Orientation = Orientation.Horizontal };
                var button = new Button(context) { Text = PositiveText };
                button.Click += (sender, e) =>
                {
                    PositiveHandler?.Invoke(dialog, new DialogClickEventArgs(DialogInterface.ButtonPositive));
                    dialog.Dismiss();
                };
                bar.AddView(button);
                layout.AddView(bar);
            }
            dialog.SetContentView(layout);
            if (KeyListener != null)
                dialog.SetOnKeyListener(KeyListener);
        }
    }

    public partial class AlertDialog : Dialog
    {
        internal readonly AlertParams Alert = new AlertParams();

        protected AlertDialog(Context context) : base(context) { }

        public void SetView(View view) => Alert.View = view;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Alert.Install(this);
        }
    }
}
