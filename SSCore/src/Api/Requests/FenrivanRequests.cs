/*
 * API requests for the VPN setup. Each names its path and, on success, writes the result into
 * persisted Loadable singletons and saves them, so later code reads the config, the server list or
 * the credentials from storage rather than from the request.
 */
using System;
using System.Collections.Generic;
using SSCore.User;
using Utilizr;
using Utilizr.Conversion;
using Utilizr.Geo;

namespace SSCore.Api.Requests
{
    public class OpenVpnConfigResult
    {
        public string OpenVpnConfig { get; set; }
    }

    /// <summary>
    /// The Fenrivan OpenVPN config, stored in VpnSecrets.
    /// </summary>
    public class GetConfigRequest : ApiRequest<OpenVpnConfigResult>
    {
        public override string Path => "vpn/config";

        protected internal override void OnSuccess(OpenVpnConfigResult result)
        {
            // The config is stored in OpenVpnConfigQualevan, and UpdatedUtc is set to the current
            // time as a Unix timestamp.
            Loadable<VpnSecrets>.Instance.OpenVpnConfigQualevan = result.OpenVpnConfig;
            Loadable<VpnSecrets>.Instance.UpdatedUtc = DateTime.UtcNow.ToUnixTimestamp();
            Loadable<VpnSecrets>.SaveInstance();
        }
    }

    public class VpnServersResult
    {
        public List<VpnLocation> Locations { get; set; }
        public GeoLocation UserLocation { get; set; }
    }

    /// <summary>
    /// The locations with their nodes, and where the API places the caller.
    /// </summary>
    public class GetVpnServersRequest : ApiRequest<VpnServersResult>
    {
        public override string Path => "vpn/servers";

        protected internal override void OnSuccess(VpnServersResult result)
        {
            // The user's location is saved first; the location list is then updated through its
            // own Update method.
            Loadable<Details>.Instance.VpnUserLocation = result.UserLocation;
            Loadable<Details>.SaveInstance();
            Loadable<VpnLocationList>.Instance.Update(result.Locations);
        }
    }

    public class VpnAccountResult
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string IkevUserName { get; set; }
        public string IkevPassword { get; set; }
    }

    /// <summary>
    /// The Fenrivan VPN user names and passwords. ForceFresh asks the API to issue new ones.
    /// </summary>
    public class GetVPNAccountRequest : ApiRequest<VpnAccountResult>
    {
        public bool ForceFresh { get; set; }

        /// <summary>
        /// ForceFresh only adds fresh=true to the query string.
        /// </summary>
        public override string Path => ForceFresh ? "vpn/account?fresh=true" : "vpn/account";

        protected internal override void OnSuccess(VpnAccountResult result)
        {
            // The passwords are stored as the API returned them, in the Encrypted fields of
            // ApiCredentials; the user names go to Details.
            Loadable<ApiCredentials>.Instance.EncryptedFenrivanVpnPassword = result.Password;
            Loadable<ApiCredentials>.Instance.EncryptedFenrivanVpnIkevPassword = result.IkevPassword;
            Loadable<ApiCredentials>.SaveInstance();

            Loadable<Details>.Instance.VPNUsernameFenrivan = result.UserName;
            Loadable<Details>.Instance.VPNIkevUsernameFenrivan = result.IkevUserName;
            // A successful fetch clears VpnAuthFailure, and it is saved together with the new user
            // names.
            Loadable<Details>.Instance.VpnAuthFailure = false;
            Loadable<Details>.SaveInstance();
        }
    }
}
