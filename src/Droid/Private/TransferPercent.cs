/*
 * Wraps a fixed float progress value as an IPercent. CustomProgressView recognises this type and
 * shows its transfer image instead of the compression one.
 */
using System;
using Android.Content;
using Android.Media;
using Android.Net;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Ghost.Droid.Util;

namespace Ghost.Droid.Private
{
    public class TransferPercent : Java.Lang.Object, IPercent
    {
        private readonly float percent;

        public TransferPercent(float percent)
        {
            this.percent = percent;
        }

        public float GetPercent()
        {
            return percent;
        }
    }
}
