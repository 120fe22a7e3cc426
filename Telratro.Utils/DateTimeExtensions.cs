using System;

namespace Telratro.Utils
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Drops the fraction of a second, keeping the kind, so dates from file systems with
        /// different precisions compare equal.
        /// </summary>
        public static DateTime TruncateToSecond(this DateTime date)
        {
            return new DateTime(date.Ticks - date.Ticks % TimeSpan.TicksPerSecond, date.Kind);
        }

        /// <summary>
        /// Tells whether more than <paramref name="age"/> has passed since the date. The date is
        /// compared with the current time of its kind (local time for a local date, UTC otherwise).
        /// </summary>
        public static bool IsOlderThan(this DateTime date, TimeSpan age)
        {
            var now = date.Kind == DateTimeKind.Local ? DateTime.Now : DateTime.UtcNow;
            return now - date > age;
        }
    }
}
