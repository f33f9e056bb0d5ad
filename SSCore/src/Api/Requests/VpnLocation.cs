/*
 * Shapes of one VPN location entry and its nodes. A location is a named place in a country, with a
 * hostname and coordinates. Each node is a hostname with one address for IKEv2 and one for
 * OpenVPN.
 */
using System.Collections.Generic;
using Utilizr.Geo;

namespace SSCore.Api.Requests
{
    public class VpnLocation
    {
        public string LocationName { get; set; }
        public string CountryCode { get; set; }
        public string Hostname { get; set; }
        public GeoLocation Location { get; set; }
        public List<VpnNode> NodeData { get; set; }
    }

    public class VpnNode
    {
        public string Hostname { get; set; }
        public string IkevIP { get; set; }
        public string OpenVpnIP { get; set; }
    }
}
