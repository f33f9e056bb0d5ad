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
    }
}
