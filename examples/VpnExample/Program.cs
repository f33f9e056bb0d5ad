// The VPN engine's part (Windows RAS, OpenVPN and the WFP firewall are not in this repository):
// drives both back ends against the API named by SECURITY_API_URL / SECURITY_VPN_API_URL and
// prints what each one gives.
using System;
using System.Linq;
using System.Net;
using System.Threading;
using SharedDesktop.Vpn;
using SSCore.Api;
using SSCore.Api.DalrotiaVpn;
using Utilizr.VPN;

namespace VpnExample
{
    public static class Program
    {
        public static void Main()
        {
            var apiClient = new APIClient();
            Run(new DalrotiaVpnProvider(apiClient, new VpnApiClient(), new Version(1, 0)));
            Run(new FenrivanVpnProvider(apiClient));
        }

        private static void Run(IVpnServiceProvider provider)
        {
            Console.WriteLine($"== {provider.ServiceProvider}");
            // The handler is attached before the post-login requests run, so an update they cause
            // is printed.
            provider.LocationsUpdated += (s, e) => Console.WriteLine("LocationsUpdated");

            // Blocks until every request returned by PostLoginRequests has signalled its wait
            // handle; WaitHandle.WaitAll accepts at most 64 handles.
            WaitHandle.WaitAll(provider.PostLoginRequests().Select(r => r.AsyncWaitHandle).ToArray());

            // The Id of the first server in the unfiltered list, or null when there is none,
            // becomes the only element of the array passed to the second call.
            var first = provider.CurrentServers().FirstOrDefault()?.Id;
            // Ordinal comparison orders SortAscValue by character code, independent of the
            // machine's culture, so "B" comes before "a".
            foreach (var server in provider.CurrentServers(new[] { first }).OrderBy(s => s.SortAscValue, StringComparer.Ordinal))
                Console.WriteLine($"server {server.Id} '{server.DisplayName}' nearest={server.IsNearest} favourite={server.IsFavourite}");

            provider.RequestFreshVpnCredentials();
            // A fixed one-second pause comes between asking for fresh credentials and reading them
            // below.
            Thread.Sleep(1000);

            foreach (var type in new[] { ConnectionType.IKEv2, ConnectionType.OpenVPN })
            {
                var userPass = provider.GetUserPass(type);
                // NetworkCredential turns the SecureString back into a plain string so it can be
                // printed.
                Console.WriteLine($"{type}: user={userPass.UserName} password={new NetworkCredential(string.Empty, userPass.Password).Password}");
            }

            Console.WriteLine("OpenVPN config:\n" + provider.GetOpenVpnConfig(7));

            foreach (var killSwitch in new[] { true, false })
                Console.WriteLine($"PreConnectAttempt(kill switch {killSwitch}): " +
                                  provider.PreConnectAttempt(ex => Console.WriteLine("  error: " + ex.Message), killSwitch));

            Console.WriteLine($"OpenVpnPort TCP={provider.OpenVpnPort(OpenVpnProtocol.TCP)} UDP={provider.OpenVpnPort(OpenVpnProtocol.UDP)}");
            Console.WriteLine("HostFileEntries: " + string.Join(", ", provider.HostFileEntries().Select(h => $"{h.Hostname}={h.IpAddress}")));
            Console.WriteLine($"WfpRemoteIps: {provider.WfpRemoteIps().Count} entries: " + string.Join(", ", provider.WfpRemoteIps().Select(a => a.szIpAddr)));
            Console.WriteLine($"WfpLocalIps: {provider.WfpLocalIps().Count} entries");

            // Dalrotia's clear forgets the token, the IKEv2 password; Fenrivan's the OpenVPN user and password.
            provider.ClearForAuthFailure();
            var clearedType = provider.ServiceProvider == ServiceProvider.Fenrivan ? ConnectionType.OpenVPN : ConnectionType.IKEv2;
            var cleared = provider.GetUserPass(clearedType);
            // A null UserName prints as "(none)", and the password is shown only by its length.
            Console.WriteLine($"After ClearForAuthFailure: {clearedType} user={cleared.UserName ?? "(none)"} password length={cleared.Password.Length}");
        }
    }
}
