/*
 * Immutable snapshot of transfer progress: the amount transferred, the total and a fraction from 0
 * to 1. Each constructor derives whichever value it is not given, and the percent-only form sets
 * both counts to -1.
 */
using System;
using Android.Graphics;
using Android.Media;

namespace Ghost.Shared.Core
{
    public class Progress
    {
        private readonly long transferred;
        private readonly long total;
        private readonly float percent;

        /// <summary>
        /// The fraction is transferred / total, so 250 of 1000 gives 0.25; a total of 0 counts as
        /// complete (1.0) instead of dividing by zero, and an exact match is pinned to 1.0.
        /// </summary>
        public Progress(long transferred, long total)
        {
            this.transferred = transferred;
            this.total = total;

            if(total == 0)
            {
                percent = 1.0f;
                return;
            }

            percent = (float)transferred / (float)total;

            if (transferred == total)
            {
                percent = 1.0f;
            }
        }

        /// <summary>
        /// Derives the transferred count by truncation: 0.25 of 1000 gives 250, and 0.333 of 10
        /// gives 3.
        /// </summary>
        public Progress(float percent, long total)
        {
            this.percent = percent;
            this.total = total;
            transferred = (long)(percent * total);
        }

        public static Progress CreateHundredPercent()
        {
            return new Progress(1.0f);
        }

        public static Progress CreateZeroPercent()
        {
            return new Progress(0.0f);
        }

        /// <summary>
        /// Percent only; total and transferred are -1, so these objects carry no counts.
        /// </summary>
        public Progress(float percent)
        {
            this.percent = percent;
            this.total = -1;
            this.transferred = -1;
        }

        public long Transferred()
        {
            return transferred;
        }

        public long Total()
        {
            return total;
        }

        public float Percent()
        {
            return percent;
        }

    }
}
