// Stand-in for Android.App.Dialog, AlertDialog and AlertDialog.Builder. A shown dialog is kept in
// Stubs.Device.Dialogs (over its activity) with its window, where the host prints and taps it.
using System;
using System.Collections.Generic;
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
        private IDialogInterfaceOnCancelListener cancelListener;
        private IDialogInterfaceOnShowListener showListener;
        private IDialogInterfaceOnKeyListener keyListener;

        public Dialog(Context context)
        {
            this.context = context;
        }

        public Dialog(Context context, int themeResId) : this(context) { }

        public Context Context => context;

        public Activity OwnerActivity => context as Activity;

        public Window Window => window ??= new Window(context);

        public bool IsShowing { get; private set; }

        public bool Cancelable { get; private set; } = true;

        public bool CanceledOnTouchOutside { get; private set; } = true;

        public event EventHandler DismissEvent;

        public event EventHandler CancelEvent;

        public void SetContentView(View view) => Window.SetContentView(view);

        public void SetCancelable(bool flag) => Cancelable = flag;

        public void SetCanceledOnTouchOutside(bool cancel)
        {
            if (cancel)
                Cancelable = true;
            CanceledOnTouchOutside = cancel;
        }

        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => dismissListener = listener;

        public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => cancelListener = listener;

        public void SetOnShowListener(IDialogInterfaceOnShowListener listener) => showListener = listener;

        public void SetOnKeyListener(IDialogInterfaceOnKeyListener listener) => keyListener = listener;

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnStart() { }

        protected virtual void OnStop() { }

        public virtual void Show()
        {
            if (IsShowing)
                return;
            if (!created)
            {
                created = true;
                OnCreate(null);
            }
            OnStart();
            IsShowing = true;
            Stubs.Device.Dialogs.Add(this);
            if (showListener != null)
                Looper.MainLooper.Enqueue(() => showListener.OnShow(this), 0, this);
        }

        public void Hide()
        {
            IsShowing = false;
            Stubs.Device.Dialogs.Remove(this);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing && !Stubs.Device.Dialogs.Contains(this))
                return;
            IsShowing = false;
            Stubs.Device.Dialogs.Remove(this);
            OnStop();
            // Android sends the dismiss to its listener as a message.
            Looper.MainLooper.Enqueue(() =>
            {
                dismissListener?.OnDismiss(this);
                DismissEvent?.Invoke(this, EventArgs.Empty);
            }, 0, this);
        }

        public virtual void Cancel()
        {
            if (IsShowing)
                Looper.MainLooper.Enqueue(() =>
                {
                    cancelListener?.OnCancel(this);
                    CancelEvent?.Invoke(this, EventArgs.Empty);
                }, 0, this);
            Dismiss();
        }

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

        /// <summary>Removes the dialog with its activity, without listeners (Android's leaked window).</summary>
        internal void Remove()
        {
            IsShowing = false;
            Stubs.Device.Dialogs.Remove(this);
        }
    }

    /// <summary>What an alert dialog holds: title, message, a view and its buttons, laid out on create.</summary>
    internal sealed partial class AlertParams
    {
        public string Title;
        public string Message;
        public View View;
        public bool Cancelable = true;
        public IDialogInterfaceOnKeyListener KeyListener;
        public IDialogInterfaceOnDismissListener DismissListener;
        public IDialogInterfaceOnCancelListener CancelListener;
        public readonly SortedDictionary<int, (string text, EventHandler<DialogClickEventArgs> handler)> Buttons = new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>();

        /// <summary>Lays the parts out in the dialog: title, message, view, then the buttons (neutral, negative, positive).</summary>
        public void Install(Dialog dialog)
        {
            var context = dialog.Context;
            var layout = new LinearLayout(context) { Orientation = Orientation.Vertical };
            if (Title != null)
                layout.AddView(new TextView(context) { Text = Title });
            if (Message != null)
                layout.AddView(new TextView(context) { Text = Message });
            if (View != null)
                layout.AddView(View);
            if (Buttons.Count > 0)
            {
                var bar = new LinearLayout(context) { Orientation = Orientation.Horizontal };
                foreach (var which in new[] { DialogInterface.ButtonNeutral, DialogInterface.ButtonNegative, DialogInterface.ButtonPositive })
                {
                    if (!Buttons.TryGetValue(which, out var button))
                        continue;
                    var view = new Button(context) { Text = button.text };
                    view.Click += (sender, e) =>
                    {
                        button.handler?.Invoke(dialog, new DialogClickEventArgs(which));
                        dialog.Dismiss();
                    };
                    bar.AddView(view);
                }
                layout.AddView(bar);
            }
            dialog.SetContentView(layout);
        }

        public void Apply(Dialog dialog)
        {
            dialog.SetCancelable(Cancelable);
            dialog.SetOnKeyListener(KeyListener);
            dialog.SetOnDismissListener(DismissListener);
            dialog.SetOnCancelListener(CancelListener);
        }
    }

    public partial class AlertDialog : Dialog
    {
        internal readonly AlertParams Alert = new AlertParams();

        protected AlertDialog(Context context) : base(context) { }

        protected AlertDialog(Context context, int themeResId) : base(context) { }

        public void SetView(View view) => Alert.View = view;

        public void SetMessage(string message) => Alert.Message = message;

        public void SetTitle(string title) => Alert.Title = title;

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) => Alert.Buttons[whichButton] = (text, handler);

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
                Copy(alert, dialog.Alert);
                alert.Apply(dialog);
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }

            internal static void Copy(AlertParams from, AlertParams to)
            {
                to.Title = from.Title;
                to.Message = from.Message;
                to.View = from.View;
                foreach (var pair in from.Buttons)
                    to.Buttons[pair.Key] = pair.Value;
            }
        }
    }
}
