using Utilizr;

namespace SSCore
{
    public class VpnSecrets : Loadable<VpnSecrets>
    {
        public string OpenVpnConfigDalrotia { get; set; }
        public string OpenVpnConfigQualevan { get; set; }
        /// <summary>
        /// Unix timestamp, seconds, of the last config stored.
        /// </summary>
        public long UpdatedUtc { get; set; }
    }
}
