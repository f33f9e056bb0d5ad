using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ApiServer;
using SSCore;
using Utilizr;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// One data folder and one API stand-in on a free loopback port for the whole run; the
    /// program's settings point at them.
    /// </summary>
    public static class TestHost
    {
        public static readonly StubApiServer Server;

        static TestHost()
        {
            var dataDir = Path.Combine(Path.GetTempPath(), "security-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("SECURITY_DATA_DIR", dataDir);

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Server = new StubApiServer(port, Path.Combine(AppContext.BaseDirectory, "data.json"));
            Server.Start();
            Loadable<Config>.Instance.ApiBaseUrl = $"http://127.0.0.1:{port}/api/";
            Loadable<Config>.Instance.VpnApiBaseUrl = $"http://127.0.0.1:{port}/vpnapi/";
            Loadable<ApiCredentials>.Instance.ApiKey = "demo-key";
        }

        public static int Count(string path) => Server.Requests.Count(p => p == path);

        /// <summary>
        /// Waits until the stand-in has served the path more often than before.
        /// </summary>
        public static bool WaitFor(string path, int before) => SpinWait.SpinUntil(() => Count(path) > before, 10000);
    }
}
