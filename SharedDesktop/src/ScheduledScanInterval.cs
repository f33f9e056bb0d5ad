/*
 * Scan intervals with two extensions: a translatable label for display, and a check whether the
 * interval has passed since a last scan time, which is given as a long and read as UTC.
 */
using System;
using GetText;
using Utilizr.Conversion;

namespace SharedDesktop
{
    public enum ScheduledScanInterval
    {
        Daily,
        Weekly,
        Monthly
    }

    public static class ScheduledScanIntervalExtensions
    {
        public static ITranslatable ToFriendlyString(this ScheduledScanInterval interval)
        {
            switch (interval)
            {
                case ScheduledScanInterval.Daily: return L._i("Daily");
                case ScheduledScanInterval.Weekly: return L._i("Weekly");
                // Any value other than Daily or Weekly, including an undefined cast value, is
                // labelled Monthly.
                default: return L._i("Monthly");
            }
        }

        /// <summary>
        /// Whether the interval has passed since the last scan; with none yet, it has.
        /// </summary>
        public static bool IsDue(this ScheduledScanInterval interval, long lastScanUtc, DateTime nowUtc)
        {
            var last = lastScanUtc.ToDateTime(DateTimeKind.Utc);
            switch (interval)
            {
                case ScheduledScanInterval.Daily: return nowUtc >= last.AddDays(1);
                case ScheduledScanInterval.Weekly: return nowUtc >= last.AddDays(7);
                // Any other value counts as monthly here too. AddMonths clips to the end of a
                // shorter month, so a scan on the 31st is due again on the 30th of a 30-day
                // following month.
                default: return nowUtc >= last.AddMonths(1);
            }
        }
    }
}
