using System;
using System.Collections.Generic;
using SSCore.Api.DalrotiaVpn.Requests;
using Utilizr;
using Utilizr.Conversion;

namespace SSCore.Api.DalrotiaVpn
{
    /// <summary>
    /// Keeps VpnRegionList current from the Dalrotia VPN API.
    /// </summary>
    public class VpnServerManager
    {
        /// <summary>
        /// A region list younger than this is kept unless an update is forced.
        /// </summary>
        public static readonly TimeSpan RefreshInterval = TimeSpan.FromHours(1);

        private readonly VpnApiClient _vpnApiClient;

        public VpnServerManager(VpnApiClient vpnApiClient)
        {
            _vpnApiClient = vpnApiClient;
        }

        /// <summary>
        /// Starts the region request when forced, when there are no regions yet, or when the list
        /// is older than RefreshInterval, and returns the requests it started.
        /// </summary>
        public List<IAsyncResult> RequestServers(bool forceUpdate = false)
        {
            var list = Loadable<VpnRegionList>.Instance;
            var updated = list.UpdatedUtc.ToDateTime(DateTimeKind.Utc);
            var started = new List<IAsyncResult>();

            if (forceUpdate || list.Regions.Count == 0 || updated + RefreshInterval < DateTime.UtcNow)
            {
                started.Add(new GetRegionsRequest().Execute(_vpnApiClient));
            }

            return started;
        }
    }
}
