/*
 * Passes an event name and its optional properties, null by default, straight to
 * AnalyticsEvents.Track.
 */
using System.Collections.Generic;
using SharedDesktop.Analytics;

namespace Engine.Win
{
    public static class AppCenterHelper
    {
        public static void TrackEvent(string eventName, IDictionary<string, string> properties = null)
        {
            AnalyticsEvents.Track(eventName, properties);
        }
    }
}
