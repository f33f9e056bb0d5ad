using System.Collections.Generic;
using System.Linq;
using Utilizr.Logging;

namespace SharedDesktop.Analytics
{
    /// <summary>
    /// The analytics service is not part of this program; events are written to the log.
    /// </summary>
    public static class AnalyticsEvents
    {
        public static void Track(string eventName, IDictionary<string, string> properties = null)
        {
            var details = properties == null ? string.Empty : string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
            Log.Info("analytics", "{0} {1}", eventName, details);
        }
    }
}
