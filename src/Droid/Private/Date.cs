/*
 * Converts UTC millisecond timestamps to local DateTime values and compares or formats them by
 * local calendar day or minute, for the conversation's day headers and times.
 */
using System;
using System.Globalization;

namespace Ghost.Droid.Private
{
    /// <summary>
    /// A day header in the conversation list. Timestamps are UTC milliseconds since 1970 and are
    /// compared in local time.
    /// </summary>
    public class Date
    {
        private readonly long timestamp;

        public Date(long timestamp)
        {
            this.timestamp = timestamp;
        }

        public bool IsSameDate(long timestamp)
        {
            return IsSameDate(this.timestamp, timestamp);
        }

        public static bool IsSameDate(long left, long right)
        {
            // Only the local calendar day counts, so 23:30 and 00:30 the next night are different
            // dates even though they are an hour apart.
            return ToLocal(left).Date == ToLocal(right).Date;
        }

        public static bool IsSameMin(long left, long right)
        {
            // Whole minutes since DateTime's zero are compared, so 10:05:00 and 10:05:59 match
            // while 10:05:59 and 10:06:00 do not.
            return ToLocal(left).Ticks / TimeSpan.TicksPerMinute == ToLocal(right).Ticks / TimeSpan.TicksPerMinute;
        }

        public string ToText()
        {
            // The fixed en-US culture keeps the short weekday in English whatever the device
            // language, after a four-digit year, month and day.
            return ToLocal(timestamp).ToString("yyyy/MM/dd ddd", CultureInfo.CreateSpecificCulture("en-US"));
        }

        internal static DateTime ToLocal(long timestamp)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(timestamp).ToLocalTime();
        }
    }
}
