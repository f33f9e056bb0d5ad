using Utilizr;
using Utilizr.Geo;

namespace SSCore.User
{
    public class Details : Loadable<Details>
    {
        public string VPNUsernameFenrivan { get; set; }
        public string VPNIkevUsernameFenrivan { get; set; }
        public bool VpnAuthFailure { get; set; }
        /// <summary>
        /// Where the VPN API places the user; null until it has answered.
        /// </summary>
        public GeoLocation VpnUserLocation { get; set; }
    }
}
