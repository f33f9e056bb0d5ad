/*
 * Supplies one VPN service's server list, credentials, OpenVPN configuration, hosts-file entries
 * and firewall address lists. Almost all of it is read from shared Loadable singletons
 * (ApiCredentials, VpnSecrets, VpnRegionList). Network work goes through two clients: _apiClient
 * for account and config requests, and _vpnApiClient, which the VpnServerManager also uses, for
 * server lists and licence requests. PostLoginRequests starts the server and config fetches,
 * RequestFreshVpnCredentials and PreConnectAttempt refresh the token and device data, and
 * GetUserPass and GetOpenVpnConfig read the stored values. Region list changes reach listeners
 * through LocationsUpdated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SSCore;
using SSCore.Api;
using SSCore.Api.DalrotiaVpn;
using SSCore.Api.DalrotiaVpn.Requests;
using SSCore.Api.Requests;
using StringResources;
using Utilizr;
using Utilizr.Conversion;
using Utilizr.Crypto;
using Utilizr.Logging;
using Utilizr.VPN;

namespace SharedDesktop.Vpn
{
    public class DalrotiaVpnProvider : IVpnServiceProvider
    {
        /// <summary>
        /// Re-raised from VpnRegionList's own LocationsUpdated, keeping the original sender and
        /// arguments.
        /// </summary>
        public event EventHandler LocationsUpdated;

        private readonly APIClient _apiClient;
        private readonly VpnApiClient _vpnApiClient;
        private readonly VpnServerManager _serverManager;
        private readonly Version _applicationVersion;

        public ServiceProvider ServiceProvider { get; } = ServiceProvider.Dalrotia;

        public DalrotiaVpnProvider(APIClient apiClient, VpnApiClient vpnApiClient, Version applicationVersion)
        {
            _apiClient = apiClient;
            _vpnApiClient = vpnApiClient;
            // The server manager gets the same VpnApiClient, so the access token and device id
            // that ClearForAuthFailure resets also apply to its server requests.
            _serverManager = new VpnServerManager(_vpnApiClient);
            _applicationVersion = applicationVersion;

            // The subscription is made once per provider instance and forwards every region list
            // update through OnLocationsUpdated.
            Loadable<VpnRegionList>.Instance.LocationsUpdated += OnLocationsUpdated;
        }

        public IEnumerable<IAsyncResult> PostLoginRequests()
        {
            // The list that RequestServers returns is reused and the config request is appended to
            // it, so the caller can wait on the server and config results together.
            var ret = _serverManager.RequestServers();
            ret.Add(new GetDalrotiaConfigRequest().Execute(_apiClient));
            return ret;
        }

        public IEnumerable<IAsyncResult> FetchServersForSchedule()
        {
            return _serverManager.RequestServers();
        }

        /// <summary>
        /// Resets both the in-memory client credentials and the persisted token. The expiry is set
        /// to 0 so that the next RequestFreshVpnCredentials takes its expired branch, because 0 is
        /// below any current Unix timestamp.
        /// </summary>
        public void ClearForAuthFailure()
        {
            _vpnApiClient.AccessToken = null;
            _vpnApiClient.DeviceId = null;

            Loadable<ApiCredentials>.Instance.EncryptedDalrotiaVpnToken = null;
            Loadable<ApiCredentials>.Instance.EncryptedDalrotiaVpnTokenExpires = 0;

            Loadable<ApiCredentials>.SaveInstance();
        }

        public void RequestFreshVpnCredentials()
        {
            // The expiry is a Unix timestamp compared with now. For example, an expiry of 1000
            // with a current time of 2000 is expired, so the account is fetched again and its
            // UserName then drives the licence request. If the token is still valid and not
            // flagged as authorised, only the device data is fetched, using the stored user.
            if (Loadable<ApiCredentials>.Instance.EncryptedDalrotiaVpnTokenExpires < DateTime.UtcNow.ToUnixTimestamp())
            {
                var req = new GetDalrotiaVPNAccountRequest();
                // This runs asynchronously. A failed account fetch is only logged, so the caller
                // gets no signal and the stored credentials stay as they were.
                _apiClient.BeginExecuteRequest(req, ar =>
                {
                    try
                    {
                        var resp = _apiClient.EndExecuteRequest(ar, req);
                        fetchDeviceData(resp.Result.UserName);
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex, StringTable.LookupString361());
                    }
                });
            }
            else if (!Loadable<ApiCredentials>.Instance.EncryptedDalrotiaVpnTokenAuth)
            {
                // fetch device data
                fetchDeviceData(Loadable<ApiCredentials>.Instance.DalrotiaVpnUser);
            }
        }

        public UserPass GetUserPass(ConnectionType connectionType)
        {
            // IKEv2 sends the stored token itself as the password. Every other connection type
            // sends a fixed prefix followed by the SHA1 hash of that token.
            if (connectionType == ConnectionType.IKEv2)
            {
                return new UserPass(
                    userName: Loadable<ApiCredentials>.Instance.DalrotiaVpnUser,
                    password: Loadable<ApiCredentials>.Instance.EncryptedDalrotiaVpnToken.ToSecureString());
            }

            return new UserPass(
                userName: Loadable<ApiCredentials>.Instance.DalrotiaVpnUser,
                password: ("2>" + Hash.SHA1(Loadable<ApiCredentials>.Instance.EncryptedDalrotiaVpnToken)).ToSecureString());
        }

        public string GetOpenVpnConfig(int daysUntilStale)
        {
            var configIsEmpty = Loadable<VpnSecrets>.Instance.OpenVpnConfigDalrotia.IsNullOrEmpty();
            // The config is stale once UpdatedUtc plus daysUntilStale lies in the past. For
            // example, with daysUntilStale 7, a config updated 10 days ago is stale and one
            // updated 3 days ago is not.
            var configIsStale = Loadable<VpnSecrets>.Instance.UpdatedUtc.ToDateTime(DateTimeKind.Utc).AddDays(daysUntilStale) < DateTime.UtcNow;

            if (configIsEmpty || configIsStale)
            {
                // The request is synchronous, so the value returned below reflects the refetch
                // when it succeeds. If the request does not replace it, the old or empty value is
                // returned.
                _apiClient.ExecuteRequest(new GetDalrotiaConfigRequest());
            }

            return Loadable<VpnSecrets>.Instance.OpenVpnConfigDalrotia;
        }

        public void RequestServersCheck(bool forceUpdate = false)
        {
            // Starts the manager's server request without keeping its handles, so the caller
            // cannot wait on it.
            _serverManager.RequestServers(forceUpdate);
        }

        public IList<IVpnServer> CurrentServers(IList<string> favouriteServers = null)
        {
            // Builds one wrapper per region, each with its favourite flag matched against the
            // region Id.
            return Loadable<VpnRegionList>.Instance.Regions
                .Select(i => new VpnRegionWrapper(i, favouriteServers))
                .Cast<IVpnServer>()
                .ToList();
        }

        public bool PreConnectAttempt(Action<Exception> errorCallback, bool isKillswitchActive)
        {
            // This is a local function rather than a cached value, so the catch block re-reads the
            // token after the account request may have stored one.
            bool lacksToken() => Loadable<ApiCredentials>.Instance.EncryptedDalrotiaVpnToken.IsNullOrEmpty();

            try
            {
                // The account is fetched synchronously only when the token or the user name is
                // missing.
                if (lacksToken() || string.IsNullOrEmpty(Loadable<ApiCredentials>.Instance.DalrotiaVpnUser))
                {
                    _apiClient.ExecuteRequest(new GetDalrotiaVPNAccountRequest());
                }
            }
            catch (Exception ex)
            {
                Log.Warning("get_vpn_account", "Failed to get Dalrotia VPN account info");

                // A failed account fetch blocks the connection only when no token is stored and
                // the kill switch is on. Otherwise the attempt continues with whatever credentials
                // exist.
                if (lacksToken() && isKillswitchActive)
                {
                    Log.Exception("get_vpn_account", ex, "Failed to get Dalrotia VPN account details and no stored account details. Kill switch is enabled");

                    var errorMessage = GetText.L._("Unable to retrieve key data needed to prepare a secure tunnel.{0}Check your internet connection and try again.", Environment.NewLine);
                    errorCallback?.Invoke(new Exception(errorMessage, ex));

                    return false;
                }
            }

            try
            {
                // The licence request is skipped when the token is already flagged as authorised.
                // A non-empty Error in the response is thrown so that it shares the catch below
                // with transport failures.
                if (!Loadable<ApiCredentials>.Instance.EncryptedDalrotiaVpnTokenAuth)
                {
                    // fetch device data
                    var resp = _vpnApiClient.ExecuteRequest(new LicenceRequest(Loadable<ApiCredentials>.Instance.DalrotiaVpnUser, _applicationVersion));
                    if (!string.IsNullOrEmpty(resp.Error))
                    {
                        throw new Exception("Error while fetching device data. Message from server: " + resp.Error);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Exception("get_vpn_account", e, "Couldn't fetch device data, proceed with caution");

                // This uses the same rule as the account step: device-data failures stop the
                // connection only for an unauthorised token with the kill switch active.
                if (!Loadable<ApiCredentials>.Instance.EncryptedDalrotiaVpnTokenAuth && isKillswitchActive)
                {
                    var errorMessage = GetText.L._("Unable to retrieve device data.{0}Check your internet connection and try again.", Environment.NewLine);
                    errorCallback?.Invoke(new Exception(errorMessage, e));

                    return false;
                }
            }

            // Returning true lets the caller go on connecting, which includes the cases where a
            // request failed while a fallback existed.
            return true;
        }

        public int OpenVpnPort(OpenVpnProtocol openVpnProtocol)
        {
            // TCP uses port 443; any other protocol value uses 1194.
            return openVpnProtocol == OpenVpnProtocol.TCP ? 443 : 1194;
        }

        public List<HostEntry> HostFileEntries()
        {
            // Produces one hosts entry per region, mapping its IKEv2 hostname to its IKEv2
            // address.
            return Loadable<VpnRegionList>.Instance.Regions
                .ToList()
                .Select(p => new HostEntry(p.Ikev2Hostname, p.Ikev2IpAddress))
                .ToList();
        }

        public List<ADDR_AND_MASK> WfpRemoteIps()
        {
            // OpenVPN and IKeV2 connect to different remote IP, we need to open firewall on both
            var serverList = Loadable<VpnRegionList>.Instance.Regions.ToList();
            // Each region contributes two entries, its IKEv2 address followed by its OpenVPN
            // address, and three fixed entries come after them. For example, 5 regions give 10 + 3
            // = 13 entries.
            var ikev2ips = serverList.Select(p => new ADDR_AND_MASK { szIpAddr = p.Ikev2IpAddress, szMask = StringTable.LookupString626() }).ToList();
            ikev2ips.AddRange(serverList.Select(p => new ADDR_AND_MASK { szIpAddr = p.OpenVpnIpAddress, szMask = StringTable.LookupString626() }));

            ikev2ips.Add(new ADDR_AND_MASK { szIpAddr = StringTable.LookupString611(), szMask = StringTable.LookupString612() });
            ikev2ips.Add(new ADDR_AND_MASK { szIpAddr = StringTable.LookupString613(), szMask = StringTable.LookupString612() });
            ikev2ips.Add(new ADDR_AND_MASK { szIpAddr = StringTable.LookupString614(), szMask = StringTable.LookupString612() });
            return ikev2ips;
        }

        /// <summary>
        /// These are the same three fixed address/mask pairs that WfpRemoteIps appends.
        /// </summary>
        public List<ADDR_AND_MASK> WfpLocalIps()
        {
            return new List<ADDR_AND_MASK>
            {
                new ADDR_AND_MASK { szIpAddr = StringTable.LookupString611(), szMask = StringTable.LookupString612() },
                new ADDR_AND_MASK { szIpAddr = StringTable.LookupString613(), szMask = StringTable.LookupString612() },
                new ADDR_AND_MASK { szIpAddr = StringTable.LookupString614(), szMask = StringTable.LookupString612() }
            };
        }

        protected virtual void OnLocationsUpdated(object sender, EventArgs e)
        {
            LocationsUpdated?.Invoke(sender, e);
        }

        /// <summary>
        /// Starts the licence request with the given user name as its device id and does not wait
        /// for it or handle its result.
        /// </summary>
        private void fetchDeviceData(string deviceId)
        {
            _vpnApiClient.BeginExecuteRequest(new LicenceRequest(deviceId, _applicationVersion));
        }
    }
}
