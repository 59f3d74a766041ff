// Stand-in for Android.Widget.Toast: a shown toast's text goes to Stubs.Device.Toasts.
using Android.Content;

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public partial class Toast : Java.Lang.Object
    {
        private readonly string text;

        private Toast(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// The context and duration are ignored; only the text is kept.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show()
        {
            lock (Stubs.Device.Toasts)
            {
                Stubs.Device.Toasts.Add(text);
            }
        }
    }
}
