using System;
using Utilizr;
using Utilizr.Conversion;

namespace SSCore.Api.Requests
{
    /// <summary>
    /// The Dalrotia OpenVPN config, stored in VpnSecrets.
    /// </summary>
    public class GetDalrotiaConfigRequest : ApiRequest<OpenVpnConfigResult>
    {
        public override string Path => "dalrotia/config";

        protected internal override void OnSuccess(OpenVpnConfigResult result)
        {
            Loadable<VpnSecrets>.Instance.OpenVpnConfigDalrotia = result.OpenVpnConfig;
            Loadable<VpnSecrets>.Instance.UpdatedUtc = DateTime.UtcNow.ToUnixTimestamp();
            Loadable<VpnSecrets>.SaveInstance();
        }
    }

    public class DalrotiaVpnAccount
    {
        public string UserName { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// Unix timestamp, seconds.
        /// </summary>
        public long Expires { get; set; }
    }

    /// <summary>
    /// The Dalrotia VPN account: a newly issued token replaces the stored one, which then still
    /// has to be accepted for this device.
    /// </summary>
    public class GetDalrotiaVPNAccountRequest : ApiRequest<DalrotiaVpnAccount>
    {
        public override string Path => "dalrotia/account";

        protected internal override void OnSuccess(DalrotiaVpnAccount result)
        {
            var credentials = Loadable<ApiCredentials>.Instance;
            credentials.DalrotiaVpnUser = result.UserName;
            credentials.EncryptedDalrotiaVpnToken = result.Token;
            credentials.EncryptedDalrotiaVpnTokenExpires = result.Expires;
            credentials.EncryptedDalrotiaVpnTokenAuth = false;
            Loadable<ApiCredentials>.SaveInstance();
        }
    }
}
