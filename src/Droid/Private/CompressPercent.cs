/*
 * Wraps a fixed float progress value as an IPercent deriving from Java.Lang.Object.
 * CustomProgressView shows any IPercent that is not a TransferPercent, such as this one, on its
 * compression image.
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
using Ghost.Shared.Core;

namespace Ghost.Droid.Private
{
    public class CompressPercent : Java.Lang.Object, IPercent
    {
        private readonly float percent;

        public CompressPercent(float percent)
        {
            this.percent = percent;
        }

        public float GetPercent()
        {
            return percent;
        }
    }
}
