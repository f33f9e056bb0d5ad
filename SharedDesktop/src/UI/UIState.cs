using Utilizr;

namespace SharedDesktop.UI
{
    /// <summary>
    /// What the desktop program remembers between runs.
    /// </summary>
    public class UIState : Loadable<UIState>
    {
        /// <summary>
        /// Unix timestamp, seconds.
        /// </summary>
        public long LastVpnFreshCredentialFetchTimestamp { get; set; }

        /// <summary>
        /// Unix timestamp, seconds, UTC.
        /// </summary>
        public long BrowsersLastScannedUtc { get; set; }

        public bool SuppressBrowsersSavedLoginsRemovalWarnings { get; set; }

        public ScheduledScanInterval ScheduledScanInterval { get; set; } = ScheduledScanInterval.Weekly;

        /// <summary>
        /// Unix timestamp, seconds, UTC, of the last SmartScan started.
        /// </summary>
        public long LastSmartScanUtc { get; set; }
    }
}
