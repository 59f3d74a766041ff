// Stand-in for Android.Content.IDialogInterface, its listener interfaces and DialogClickEventArgs.
using System;
using Android.Runtime;
using Android.Views;

namespace Android.Content
{
    public partial interface IDialogInterface
    {
        void Cancel();

        void Dismiss();
    }

    public partial interface IDialogInterfaceOnDismissListener
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public partial interface IDialogInterfaceOnKeyListener
    {
        bool OnKey(IDialogInterface dialog, [GeneratedEnum] Keycode keyCode, KeyEvent e);
    }

    public static partial class DialogInterface
    {
        public const int ButtonPositive = -1;
    }

    public partial class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}
