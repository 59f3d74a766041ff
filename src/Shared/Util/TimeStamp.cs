using System;

namespace Ghost.Shared.Util
{
    /// <summary>
    /// Lazily creates a single instance.
    /// </summary>
    public class TimeStamp
    {
        static TimeStamp instance;

        TimeStamp() { }

        public static TimeStamp GetInstance()
        {
            if (instance == null)
            {
                instance = new TimeStamp();
            }
            return instance;
        }

        /// <summary>
        /// Returns whole milliseconds since 1970-01-01 UTC, with the fraction cut off by the cast;
        /// for example, 1.5 seconds past that moment gives 1500.
        /// </summary>
        public long Current()
        {
            DateTime date = DateTime.Now;
            date = date.ToUniversalTime();
            return (long)date.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }
    }
}
