// Stand-in for Android.Content.ClipboardManager: the device's one clipboard, kept in
// Stubs.Device.Clipboard where the host and the tests can read it.
namespace Android.Content
{
    public partial class ClipboardManager : Java.Lang.Object
    {
        public ClipData PrimaryClip
        {
            get => Stubs.Device.Clipboard;
            set => Stubs.Device.Clipboard = value;
        }

    }
}
