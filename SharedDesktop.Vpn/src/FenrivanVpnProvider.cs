/*
 * Serves a second VPN service through the same provider contract, built on location lists that
 * carry per-node data instead of one address per region. Server and config requests go straight
 * through _apiClient. Credentials come from User.Details and ApiCredentials, and the OpenVPN port
 * comes from Settings. PreConnectAttempt does no work and RequestServersCheck does nothing, so
 * server data changes only through PostLoginRequests and FetchServersForSchedule. Location list
 * updates are re-raised through LocationsUpdated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharedDesktop.UI;
using SSCore;
using SSCore.Api;
using SSCore.Api.Requests;
using StringResources;
using Utilizr;
using Utilizr.Conversion;
using Utilizr.VPN;

namespace SharedDesktop.Vpn
{
    public class FenrivanVpnProvider : IVpnServiceProvider
    {
        public event EventHandler LocationsUpdated;

        private readonly APIClient _apiClient;

        public ServiceProvider ServiceProvider { get; }

        public FenrivanVpnProvider(APIClient apiClient)
        {
            _apiClient = apiClient;

            Loadable<VpnLocationList>.Instance.LocationsUpdated += OnLocationsUpdated;
        }

        public IEnumerable<IAsyncResult> PostLoginRequests()
        {
            // Both requests are started together, and the caller receives both handles to wait on.
            return new List<IAsyncResult>
            {
                new GetConfigRequest().Execute(_apiClient),
                new GetVpnServersRequest().Execute(_apiClient)
            };
        }

        public IEnumerable<IAsyncResult> FetchServersForSchedule()
        {
            // Returns a single-element list so that it matches the shape PostLoginRequests
            // returns.
            var vpnServerResponse = _apiClient.BeginExecuteRequest(new GetVpnServersRequest());
            return new List<IAsyncResult> { vpnServerResponse };
        }

        public void ClearForAuthFailure()
        {
            // Clears the stored password and user name and sets VpnAuthFailure. Each Loadable is
            // saved after its own changes.
            Loadable<ApiCredentials>.Instance.EncryptedFenrivanVpnPassword = null;
            Loadable<ApiCredentials>.SaveInstance();

            Loadable<User.Details>.Instance.VPNUsernameFenrivan = null;
            Loadable<User.Details>.Instance.VpnAuthFailure = true;
            Loadable<User.Details>.SaveInstance();
        }

        public void RequestFreshVpnCredentials()
        {
            // This is a throttle of at most one forced fetch per seven days. The timestamp is
            // written when the request starts, not when it succeeds, so a failed fetch also holds
            // off the next one. For example, if the last fetch was 3 days ago, the method returns
            // at once.
            var last = Loadable<UIState>.Instance.LastVpnFreshCredentialFetchTimestamp.ToDateTime(DateTimeKind.Utc);

            // Only try once a week
            if ((DateTime.UtcNow - last).TotalDays < 7)
            {
                return;
            }

            // ForceFresh is set on the account request, and the request is started without waiting
            // for its result.
            _apiClient.BeginExecuteRequest(new GetVPNAccountRequest { ForceFresh = true });
            Loadable<UIState>.Instance.LastVpnFreshCredentialFetchTimestamp = DateTime.UtcNow.ToUnixTimestamp();
            Loadable<UIState>.SaveInstanceAsync();
        }

        public UserPass GetUserPass(ConnectionType connectionType)
        {
            // IKEv2 uses its own user name and password pair, separate from the OpenVPN pair
            // below.
            if (connectionType == ConnectionType.IKEv2)
            {
                return new UserPass(
                    userName: Loadable<User.Details>.Instance.VPNIkevUsernameFenrivan,
                    password: Loadable<ApiCredentials>.Instance.VpnIkevPasswordFenrivan());
            }

            return new UserPass(
                userName: Loadable<User.Details>.Instance.VPNUsernameFenrivan,
                password: Loadable<ApiCredentials>.Instance.VpnPasswordFenrivan());
        }

        public string GetOpenVpnConfig(int daysUntilStale)
        {
            var configIsEmpty = Loadable<VpnSecrets>.Instance.OpenVpnConfigQualevan.IsNullOrEmpty();
            // The staleness test matches the other provider's: UpdatedUtc plus daysUntilStale
            // earlier than now triggers a synchronous refetch before the stored config is read.
            var configIsStale = Loadable<VpnSecrets>.Instance.UpdatedUtc.ToDateTime(DateTimeKind.Utc).AddDays(daysUntilStale) < DateTime.UtcNow;

            if (configIsEmpty || configIsStale)
            {
                _apiClient.ExecuteRequest(new GetConfigRequest());
            }

            return Loadable<VpnSecrets>.Instance.OpenVpnConfigQualevan;
        }

        public void RequestServersCheck(bool forceUpdate = false)
        {
            // No-op
        }

        public IList<IVpnServer> CurrentServers(IList<string> favouriteServers = null)
        {
            return Loadable<VpnLocationList>.Instance.Locations
                .Select(i => new VPNLocationWrapper(i, favouriteServers))
                .Cast<IVpnServer>()
                .ToList();
        }

        public bool PreConnectAttempt(Action<Exception> errorCallback, bool isKillswitchActive)
        {
            // Always allows the connection to go ahead and never calls errorCallback.
            return true;
        }

        public int OpenVpnPort(OpenVpnProtocol openVpnProtocol)
        {
            // The port comes from user settings, and the protocol argument is not consulted.
            return Loadable<Settings>.Instance.OpenVpnPort;
        }

        /// <summary>
        /// One entry for each node across all locations. A location whose NodeData is null adds none.
        /// </summary>
        public List<HostEntry> HostFileEntries()
        {
            return Loadable<VpnLocationList>.Instance.Locations.ToList()
                .SelectMany(i => i.NodeData ?? new List<VpnNode>())
                .Select(i => new HostEntry(i.Hostname, i.IkevIP))
                .ToList();
        }

        public List<ADDR_AND_MASK> WfpRemoteIps()
        {
            // OpenVPN and IKEv2 connect to different remote IPs, we need to open firewall on both
            var serverList = Loadable<VpnLocationList>.Instance.Locations.ToList().SelectMany(p => p.NodeData ?? new List<VpnNode>()).ToList();
            // Each node contributes its IKEv2 address and then its OpenVPN address, followed by
            // one fixed entry. For example, 2 locations with 3 nodes each give 12 + 1 = 13
            // entries.
            var ikev2Ips = serverList.Select(ip => new ADDR_AND_MASK { szIpAddr = ip.IkevIP, szMask = StringTable.LookupString626() }).ToList();
            ikev2Ips.AddRange(serverList.Select(i => new ADDR_AND_MASK { szIpAddr = i.OpenVpnIP, szMask = StringTable.LookupString626() }));

            ikev2Ips.Add(new ADDR_AND_MASK { szIpAddr = StringTable.LookupString624(), szMask = StringTable.LookupString625() });
            return ikev2Ips;
        }

        public List<ADDR_AND_MASK> WfpLocalIps()
        {
            // This is the same fixed address/mask pair that WfpRemoteIps appends.
            return new List<ADDR_AND_MASK>
            {
                new ADDR_AND_MASK { szIpAddr = StringTable.LookupString624(), szMask = StringTable.LookupString625() }
            };
        }

        protected virtual void OnLocationsUpdated(object sender, EventArgs e)
        {
            LocationsUpdated?.Invoke(sender, e);
        }
    }
}
