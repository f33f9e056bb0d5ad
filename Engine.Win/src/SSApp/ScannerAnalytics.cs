/*
 * Reports a scanner's start and finish as analytics events. Each event is tagged with the
 * scanner's enum name, such as "BrowserCleanup", and with the source string the caller gives.
 */
using System.Collections.Generic;
using SharedDesktop.Analytics;

namespace Engine.Win.SSApp
{
    /// <summary>
    /// Start and finish events of the scanners.
    /// </summary>
    public static class ScannerAnalytics
    {
        public enum Scanner
        {
            BrowserCleanup
        }

        public static void Starting(Scanner scanner, string source)
        {
            AnalyticsEvents.Track("SCANNER_STARTING", new Dictionary<string, string> { ["scanner"] = scanner.ToString(), ["source"] = source });
        }

        public static void Finishing(Scanner scanner, string source, Dictionary<string, string> extra)
        {
            // Copies extra first and then sets scanner and source, so those two keys overwrite any
            // entries of the same name in extra. A null extra makes the Dictionary copy
            // constructor throw.
            var properties = new Dictionary<string, string>(extra) { ["scanner"] = scanner.ToString(), ["source"] = source };
            AnalyticsEvents.Track("SCANNER_FINISHING", properties);
        }
    }
}
