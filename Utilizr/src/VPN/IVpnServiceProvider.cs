using System;
using System.Collections.Generic;

namespace Utilizr.VPN
{
    /// <summary>
    /// A VPN back end as the VPN engine uses it: its servers, credentials, config and the
    /// addresses the engine writes to the hosts file and opens in the firewall.
    /// </summary>
    public interface IVpnServiceProvider
    {
        event EventHandler LocationsUpdated;

        ServiceProvider ServiceProvider { get; }

        IEnumerable<IAsyncResult> PostLoginRequests();
        IEnumerable<IAsyncResult> FetchServersForSchedule();
        void ClearForAuthFailure();
        void RequestFreshVpnCredentials();
        UserPass GetUserPass(ConnectionType connectionType);
        string GetOpenVpnConfig(int daysUntilStale);
        void RequestServersCheck(bool forceUpdate = false);
        IList<IVpnServer> CurrentServers(IList<string> favouriteServers = null);
        bool PreConnectAttempt(Action<Exception> errorCallback, bool isKillswitchActive);
        int OpenVpnPort(OpenVpnProtocol openVpnProtocol);
        List<HostEntry> HostFileEntries();
        List<ADDR_AND_MASK> WfpRemoteIps();
        List<ADDR_AND_MASK> WfpLocalIps();
    }

    /// <summary>
    /// One entry of the server list.
    /// </summary>
    public interface IVpnServer
    {
        string Id { get; }
        string DisplayName { get; }
        string DisplayNameUpper { get; }
        string CountryCode { get; }
        string Flag { get; }
        string[] Ikev2Hostnames { get; }
        string[] OpenVpnIpAddresses { get; }
        bool IsFavourite { get; set; }
        bool IsNearest { get; }
        string SortAscValue { get; }
        void InvalidateLocale(string ietfLanguageTag);
    }
}
