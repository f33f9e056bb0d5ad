using GetText;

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
                default: return L._i("Monthly");
            }
        }
    }
}
