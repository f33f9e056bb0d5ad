/*
 * Runs the two VPN providers against the local test host and checks what they fetch after login
 * and when they refetch regions, configuration and credentials. It also checks what they store and
 * clear on an auth failure and which host and firewall entries they produce. The tests share state
 * through the Loadable singletons for credentials, secrets, details and region lists, so each one
 * sets the fields it depends on before acting. Requests are asynchronous, and the Vpn helpers wait
 * on their handles or on LocationsUpdated, with a ten-second limit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using SharedDesktop.UI;
using SharedDesktop.Vpn;
using SSCore;
using SSCore.Api;
using SSCore.Api.DalrotiaVpn;
using SSCore.Api.Requests;
using SSCore.User;
using Utilizr;
using Utilizr.Conversion;
using Utilizr.Geo;
using Utilizr.VPN;

namespace Security.Tests
{
    public static class Vpn
    {
        /// <summary>
        /// WaitHandle.WaitAll accepts at most 64 handles and returns false on timeout, which fails
        /// the assertion.
        /// </summary>
        public static void WaitAll(IEnumerable<IAsyncResult> requests) =>
            Assert.True(WaitHandle.WaitAll(requests.Select(r => r.AsyncWaitHandle).ToArray(), 10000));

        public static void WaitForUpdate(IVpnServiceProvider provider, Action start)
        {
            // The handler is added before start runs so an update raised at once is not missed,
            // and it is removed once the update has arrived.
            using var updated = new ManualResetEventSlim();
            EventHandler handler = (s, e) => updated.Set();
            provider.LocationsUpdated += handler;
            start();
            Assert.True(updated.Wait(10000));
            provider.LocationsUpdated -= handler;
        }

        /// <summary>
        /// NetworkCredential is used only to read the stored password back as plain text.
        /// </summary>
        public static string Password(UserPass userPass) => new NetworkCredential(string.Empty, userPass.Password).Password;

        /// <summary>
        /// Ordinal ordering by SortAscValue gives the list order, with the given ids passed as
        /// favourites.
        /// </summary>
        public static List<string> SortedIds(IVpnServiceProvider provider, params string[] favourites) =>
            provider.CurrentServers(favourites).OrderBy(s => s.SortAscValue, StringComparer.Ordinal).Select(s => s.Id).ToList();

        /// <summary>
        /// A negative count gives a time in the future: DaysAgo(-29) is 29 days ahead.
        /// </summary>
        public static long DaysAgo(double days) => DateTime.UtcNow.AddDays(-days).ToUnixTimestamp();
    }

    public class DalrotiaVpnProviderTests
    {
        private readonly VpnApiClient _vpnApiClient;
        private readonly DalrotiaVpnProvider _provider;

        public DalrotiaVpnProviderTests()
        {
            // The property is read only for its effect, so the test host is up before the clients
            // are made.
            _ = TestHost.Server;
            _vpnApiClient = new VpnApiClient();
            _provider = new DalrotiaVpnProvider(new APIClient(), _vpnApiClient, new Version(2, 1));
        }

        [Fact]
        public void PostLoginRequests_fetch_regions_and_config_and_list_nearest_then_favourites()
        {
            // Emptying the region list and the stored config makes the provider fetch both.
            Loadable<VpnRegionList>.Instance.Update(new List<MergedVpnRegion>(), 0);
            Loadable<VpnSecrets>.Instance.OpenVpnConfigDalrotia = null;
            var updates = 0;
            _provider.LocationsUpdated += (s, e) => updates++;

            Vpn.WaitAll(_provider.PostLoginRequests());

            Assert.Equal(1, updates);
            Assert.Contains("remote 198.51.100.21", Loadable<VpnSecrets>.Instance.OpenVpnConfigDalrotia);
            // gb-lon comes first as nearest, then us-nyc as the favourite, then de-fra.
            Assert.Equal(new[] { "gb-lon", "us-nyc", "de-fra" }, Vpn.SortedIds(_provider, "us-nyc"));
            var london = (VpnRegionWrapper)_provider.CurrentServers().First();
            // The wrapper holds the same region object that is kept in the shared list, not a
            // copy.
            Assert.Same(Loadable<VpnRegionList>.Instance.Regions[0], london.VpnRegion);
        }

        [Fact]
        public void Regions_are_refetched_on_schedule_only_when_stale_and_always_when_forced()
        {
            // Right after a forced check the regions are fresh, so the schedule starts no
            // requests.
            Vpn.WaitForUpdate(_provider, () => _provider.RequestServersCheck(true));
            Assert.Empty(_provider.FetchServersForSchedule());

            // Two hours old counts as stale; after the fetch, UpdatedUtc must be within 0.01 days,
            // about 14 minutes, of now.
            Loadable<VpnRegionList>.Instance.UpdatedUtc = DateTime.UtcNow.AddHours(-2).ToUnixTimestamp();
            Vpn.WaitAll(_provider.FetchServersForSchedule());
            Assert.True(Loadable<VpnRegionList>.Instance.UpdatedUtc > Vpn.DaysAgo(0.01));
        }

        [Fact]
        public void Expired_token_is_renewed_then_sent_for_a_licence_and_passwords_follow_from_it()
        {
            var credentials = Loadable<ApiCredentials>.Instance;
            // An expiry of 0 marks the token as expired. The licence request count is read first,
            // so the wait below can tell a new request from one made by an earlier test.
            credentials.EncryptedDalrotiaVpnTokenExpires = 0;
            var before = TestHost.Count("vpnapi/licence");

            _provider.RequestFreshVpnCredentials();

            Assert.True(TestHost.WaitFor("vpnapi/licence", before));
            Assert.Equal("demo.user", credentials.DalrotiaVpnUser);
            // The renewed token must expire more than 29 days ahead.
            Assert.True(credentials.EncryptedDalrotiaVpnTokenExpires > Vpn.DaysAgo(-29));
            Assert.False(credentials.EncryptedDalrotiaVpnTokenAuth);

            var token = credentials.EncryptedDalrotiaVpnToken;
            var sha1 = Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(token)));
            // IKEv2 uses the token itself; OpenVPN uses 2> followed by the lowercase hex SHA-1 of
            // the token's UTF-8 bytes.
            Assert.Equal(token, Vpn.Password(_provider.GetUserPass(ConnectionType.IKEv2)));
            Assert.Equal("2>" + sha1, Vpn.Password(_provider.GetUserPass(ConnectionType.OpenVPN)));
        }

        [Fact]
        public void ClearForAuthFailure_forgets_the_token_in_the_client_and_on_disk()
        {
            _vpnApiClient.AccessToken = "access";
            _vpnApiClient.DeviceId = "device";
            Loadable<ApiCredentials>.Instance.EncryptedDalrotiaVpnToken = "rejected-token";
            Loadable<ApiCredentials>.Instance.EncryptedDalrotiaVpnTokenExpires = Vpn.DaysAgo(-5);

            _provider.ClearForAuthFailure();

            Assert.Null(_vpnApiClient.AccessToken);
            Assert.Null(_vpnApiClient.DeviceId);
            Assert.Equal(0, Loadable<ApiCredentials>.Instance.EncryptedDalrotiaVpnTokenExpires);
            // The saved credentials file is read to show the token is gone on disk, not only in
            // memory.
            var saved = File.ReadAllText(Path.Combine(DataFolder.Path, "SSCore.ApiCredentials.json"));
            Assert.DoesNotContain("rejected-token", saved);
        }

        [Fact]
        public void OpenVpnConfig_is_fetched_when_empty_or_stale_and_kept_otherwise()
        {
            var secrets = Loadable<VpnSecrets>.Instance;
            secrets.OpenVpnConfigDalrotia = "stored";
            secrets.UpdatedUtc = Vpn.DaysAgo(6);
            // 7 is the largest allowed age in days. A config stored 6 days ago is kept; one 8 days
            // old, or a missing one, is fetched again, and the fetched text starts with client.
            Assert.Equal("stored", _provider.GetOpenVpnConfig(7));

            secrets.UpdatedUtc = Vpn.DaysAgo(8);
            Assert.StartsWith("client", _provider.GetOpenVpnConfig(7));

            secrets.OpenVpnConfigDalrotia = null;
            Assert.StartsWith("client", _provider.GetOpenVpnConfig(7));
        }

        [Fact]
        public void PreConnectAttempt_blocks_only_with_the_kill_switch_on_and_data_missing()
        {
            var credentials = Loadable<ApiCredentials>.Instance;
            var errors = 0;
            bool attempt(DalrotiaVpnProvider provider, bool killSwitch) => provider.PreConnectAttempt(ex => errors++, killSwitch);

            credentials.EncryptedDalrotiaVpnToken = "stored";
            credentials.DalrotiaVpnUser = "demo.user";
            credentials.EncryptedDalrotiaVpnTokenAuth = true;
            // With a token, a user and TokenAuth true, the attempt goes ahead even with the kill
            // switch on.
            Assert.True(attempt(_provider, true));

            credentials.EncryptedDalrotiaVpnTokenAuth = false;
            // With TokenAuth false, the kill switch blocks the attempt and the error callback runs
            // once; without the kill switch the attempt goes ahead with no error.
            Assert.False(attempt(_provider, true));
            Assert.Equal(1, errors);
            Assert.True(attempt(_provider, false));

            credentials.EncryptedDalrotiaVpnToken = null;
            // Port 1 on the loopback address gives a provider whose requests cannot succeed, so
            // the missing token cannot be fetched.
            var offline = new DalrotiaVpnProvider(new APIClient("http://127.0.0.1:1/"), new VpnApiClient("http://127.0.0.1:1/"), new Version(2, 1));
            Assert.False(attempt(offline, true));
            Assert.Equal(2, errors);
            // With the kill switch off, the offline provider still goes ahead and reports no
            // error.
            Assert.True(attempt(offline, false));
            Assert.Equal(2, errors);

            // This provider uses these fixed ports, while the other provider reads its port from
            // settings.
            Assert.Equal(443, _provider.OpenVpnPort(OpenVpnProtocol.TCP));
            Assert.Equal(1194, _provider.OpenVpnPort(OpenVpnProtocol.UDP));
        }

        [Fact]
        public void Host_entries_and_firewall_lists_cover_every_region()
        {
            Vpn.WaitForUpdate(_provider, () => _provider.RequestServersCheck(true));

            // One IKEv2 host name per region, in the region list's order.
            Assert.Equal(new[] { "gb-lon.ikev2.vpn.test", "de-fra.ikev2.vpn.test", "us-nyc.ikev2.vpn.test" }, _provider.HostFileEntries().Select(h => h.Hostname));
            var remote = _provider.WfpRemoteIps();
            // Two remote addresses per region plus three more make 9; the count and entry 3 fix
            // the layout of the list.
            Assert.Equal(2 * 3 + 3, remote.Count);
            Assert.Equal("198.51.100.11", remote[3].szIpAddr);
            Assert.Equal(3, _provider.WfpLocalIps().Count);
        }
    }

    public class FenrivanVpnProviderTests
    {
        private readonly FenrivanVpnProvider _provider;

        public FenrivanVpnProviderTests()
        {
            _ = TestHost.Server;
            _provider = new FenrivanVpnProvider(new APIClient());
        }

        [Fact]
        public void PostLoginRequests_fetch_config_and_locations_and_list_nearest_first()
        {
            // Clearing the config makes the provider fetch it again; the user location starts
            // unset.
            Loadable<VpnSecrets>.Instance.OpenVpnConfigQualevan = null;
            Loadable<Details>.Instance.VpnUserLocation = null;

            Vpn.WaitAll(_provider.PostLoginRequests());

            Assert.Contains("remote 203.0.113.13", Loadable<VpnSecrets>.Instance.OpenVpnConfigQualevan);
            // nl.vpn.test is the favourite, yet fr.vpn.test still comes first as nearest.
            Assert.Equal(new[] { "fr.vpn.test", "nl.vpn.test", "jp.vpn.test" }, Vpn.SortedIds(_provider, "nl.vpn.test"));

            // Latitude 35, longitude 135 lies in Japan, so the jp node becomes nearest and moves
            // to the front.
            Loadable<Details>.Instance.VpnUserLocation = new GeoLocation { Latitude = 35, Longitude = 135 };
            Assert.Equal(new[] { "jp.vpn.test", "nl.vpn.test", "fr.vpn.test" }, Vpn.SortedIds(_provider, "nl.vpn.test"));

            Loadable<Details>.Instance.VpnUserLocation = null;
            // With no user location, no server is marked nearest.
            Assert.DoesNotContain(_provider.CurrentServers(), s => s.IsNearest);
        }

        [Fact]
        public void OpenVpnConfig_is_refetched_when_stale_and_port_comes_from_settings()
        {
            // A config one day old is kept; at 8 days it is older than the 7 allowed and is
            // fetched again.
            Loadable<VpnSecrets>.Instance.OpenVpnConfigQualevan = "stored";
            Loadable<VpnSecrets>.Instance.UpdatedUtc = Vpn.DaysAgo(1);
            Assert.Equal("stored", _provider.GetOpenVpnConfig(7));
            Loadable<VpnSecrets>.Instance.UpdatedUtc = Vpn.DaysAgo(8);
            Assert.StartsWith("client", _provider.GetOpenVpnConfig(7));

            // The port is taken from settings, the same for both protocols.
            Loadable<Settings>.Instance.OpenVpnPort = 1195;
            Assert.Equal(1195, _provider.OpenVpnPort(OpenVpnProtocol.TCP));
            Assert.Equal(1195, _provider.OpenVpnPort(OpenVpnProtocol.UDP));
        }

        [Fact]
        public void Fresh_credentials_are_fetched_at_most_once_a_week_and_give_the_user_pass()
        {
            var before = TestHost.Count("api/vpn/account?fresh=true");
            // 6.9 days since the last fetch is under a week, so this call fetches nothing. At 7.1
            // days the first call fetches and the second, right after, does not, giving exactly
            // one request.
            Loadable<UIState>.Instance.LastVpnFreshCredentialFetchTimestamp = Vpn.DaysAgo(6.9);
            _provider.RequestFreshVpnCredentials();

            Loadable<UIState>.Instance.LastVpnFreshCredentialFetchTimestamp = Vpn.DaysAgo(7.1);
            _provider.RequestFreshVpnCredentials();
            _provider.RequestFreshVpnCredentials();

            Assert.True(TestHost.WaitFor("api/vpn/account?fresh=true", before));
            Assert.True(SpinWait.SpinUntil(() => Loadable<Details>.Instance.VPNIkevUsernameFenrivan != null, 10000));
            // The pause lets any extra request arrive before the count is checked.
            Thread.Sleep(200);
            Assert.Equal(before + 1, TestHost.Count("api/vpn/account?fresh=true"));

            var ikev2 = _provider.GetUserPass(ConnectionType.IKEv2);
            var openVpn = _provider.GetUserPass(ConnectionType.OpenVPN);
            // The IKEv2 user name carries an @ikev2 suffix, and each connection type has its own
            // stored password.
            Assert.Equal(("demo.user@ikev2", "demo.user"), (ikev2.UserName, openVpn.UserName));
            Assert.Equal(Loadable<ApiCredentials>.Instance.EncryptedFenrivanVpnIkevPassword, Vpn.Password(ikev2));
            Assert.Equal(Loadable<ApiCredentials>.Instance.EncryptedFenrivanVpnPassword, Vpn.Password(openVpn));
            Assert.NotEqual(Vpn.Password(ikev2), Vpn.Password(openVpn));
        }

        [Fact]
        public void ClearForAuthFailure_clears_password_and_user_and_flags_the_failure()
        {
            Loadable<ApiCredentials>.Instance.EncryptedFenrivanVpnPassword = "pw";
            Loadable<Details>.Instance.VPNUsernameFenrivan = "user";

            _provider.ClearForAuthFailure();

            Assert.Null(Loadable<ApiCredentials>.Instance.EncryptedFenrivanVpnPassword);
            Assert.Null(Loadable<Details>.Instance.VPNUsernameFenrivan);
            Assert.True(Loadable<Details>.Instance.VpnAuthFailure);
        }

        [Fact]
        public void Host_entries_and_firewall_lists_cover_every_node()
        {
            Vpn.WaitAll(_provider.FetchServersForSchedule());

            // Host entries follow the nodes, four of them, although there are only three
            // locations.
            Assert.Equal(new[] { "nl1.vpn.test", "nl2.vpn.test", "fr1.vpn.test", "jp1.vpn.test" }, _provider.HostFileEntries().Select(h => h.Hostname));
            var remote = _provider.WfpRemoteIps();
            // Two remote addresses per node plus one make 9, and there is a single local address.
            Assert.Equal(2 * 4 + 1, remote.Count);
            Assert.Equal("203.0.113.11", remote[4].szIpAddr);
            Assert.Single(_provider.WfpLocalIps());

            // A location added without nodes changes neither list, so both are built from node
            // data.
            Loadable<VpnLocationList>.Instance.Locations.Add(new VpnLocation { LocationName = "Spain", Hostname = "es.vpn.test" });
            Assert.Equal(4, _provider.HostFileEntries().Count);
            Assert.Equal(2 * 4 + 1, _provider.WfpRemoteIps().Count);
        }
    }
}
