using System;
using System.Collections.Generic;
using Utilizr;

namespace SSCore.Api.DalrotiaVpn
{
    public class MergedVpnRegion
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Ikev2Hostname { get; set; }
        public string Ikev2IpAddress { get; set; }
        public string OpenVpnIpAddress { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>
        /// Set on the one region closest to where the VPN API places the user.
        /// </summary>
        public bool IsNearest { get; set; }
    }

    public class VpnRegionList : Loadable<VpnRegionList>
    {
        public event EventHandler LocationsUpdated;

        public List<MergedVpnRegion> Regions { get; set; } = new List<MergedVpnRegion>();

        /// <summary>
        /// Unix timestamp, seconds, of the last update.
        /// </summary>
        public long UpdatedUtc { get; set; }

        public void Update(List<MergedVpnRegion> regions, long updatedUtc)
        {
            Regions = regions;
            UpdatedUtc = updatedUtc;
            Save();
            LocationsUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
