// Stand-in for the account and VPN API servers, which are not part of this repository. It serves,
// on 127.0.0.1, what SSCore's requests ask for, computed from data.json: the Dalrotia VPN account
// (a token and expiry it issues), the Dalrotia regions and OpenVPN config, the Fenrivan OpenVPN
// config, locations with nodes and the caller's location, the Fenrivan VPN account, and the
// account for the stored sign-in key: unpaid, created and its subscription ended as long ago as
// the data says. Its licence endpoint always refuses; a sign-in key other than the data's is
// refused the account and both VPN accounts.
// Website links get a plain page naming what was asked for.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace ApiServer
{
    public class StubApiServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly JsonObject _data;
        private string _fenrivanPassword;
        private string _fenrivanIkevPassword;

        public int Port { get; }

        /// <summary>
        /// Every request path served, in order, with its query.
        /// </summary>
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        public StubApiServer(int port, string dataFile)
        {
            Port = port;
            _data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
            _fenrivanPassword = NewSecret();
            _fenrivanIkevPassword = NewSecret();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Prefixes.Add($"http://localhost:{port}/");
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await _listener.GetContextAsync();
                    }
                    catch (Exception) when (!_listener.IsListening)
                    {
                        return;
                    }
                    _ = Task.Run(() => Serve(context));
                }
            });
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.Trim('/');
            Requests.Enqueue(path + context.Request.Url.Query);

            var (status, body) = Answer(path, context.Request);
            var page = path.StartsWith("web/") ? $"<html><body><h1>Website stand-in</h1><p>{WebUtility.HtmlEncode(path + context.Request.Url.Query)}</p></body></html>" : null;
            var bytes = Encoding.UTF8.GetBytes(page ?? body.ToJsonString());
            context.Response.StatusCode = page != null ? 200 : status;
            context.Response.ContentType = page != null ? "text/html" : "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }

        private (int, JsonNode) Answer(string path, HttpListenerRequest request)
        {
            var regions = _data["dalrotiaRegions"].AsArray();
            var locations = _data["fenrivanLocations"].AsArray();
            var user = _data["user"];

            if ((path == "api/account" || path == "api/dalrotia/account" || path == "api/vpn/account") && request.Headers["Authorization"] != "Bearer " + (string)user["apiKey"])
                return (401, new JsonObject { ["error"] = "Sign-in refused" });

            switch (path)
            {
                case "api/account":
                    return Ok(new JsonObject
                    {
                        ["accountType"] = "Free",
                        ["email"] = (string)user["email"],
                        ["createdUtc"] = DateTimeOffset.UtcNow.AddDays(-(int)user["createdDaysAgo"]).ToUnixTimeSeconds(),
                        ["expiresUtc"] = DateTimeOffset.UtcNow.AddDays(-(int)user["subscriptionEndedDaysAgo"]).ToUnixTimeSeconds()
                    });

                case "api/dalrotia/account":
                    var expires = DateTimeOffset.UtcNow.AddDays((int)_data["tokenLifetimeDays"]).ToUnixTimeSeconds();
                    return Ok(new JsonObject { ["userName"] = (string)user["userName"], ["token"] = NewSecret(), ["expires"] = expires });

                case "api/dalrotia/config":
                    return Ok(new JsonObject { ["openVpnConfig"] = OpenVpnConfig(regions.Select(r => (string)r["openVpnIpAddress"])) });

                case "vpnapi/regions":
                    return Ok(new JsonObject { ["regions"] = regions.DeepClone(), ["location"] = _data["callerLocation"].DeepClone() });

                case "vpnapi/licence":
                    var licence = JsonNode.Parse(new StreamReader(request.InputStream).ReadToEnd());
                    return (200, new JsonObject { ["error"] = $"No licence for device '{(string)licence["deviceId"]}'" });

                case "api/vpn/config":
                    var nodes = locations.SelectMany(l => l["nodeData"].AsArray());
                    return Ok(new JsonObject { ["openVpnConfig"] = OpenVpnConfig(nodes.Select(n => (string)n["openVpnIP"])) });

                case "api/vpn/servers":
                    return Ok(new JsonObject { ["locations"] = locations.DeepClone(), ["userLocation"] = _data["callerLocation"].DeepClone() });

                case "api/vpn/account":
                    if (request.QueryString["fresh"] == "true")
                    {
                        _fenrivanPassword = NewSecret();
                        _fenrivanIkevPassword = NewSecret();
                    }
                    var name = (string)user["userName"];
                    return Ok(new JsonObject
                    {
                        ["userName"] = name,
                        ["password"] = _fenrivanPassword,
                        ["ikevUserName"] = name + "@ikev2",
                        ["ikevPassword"] = _fenrivanIkevPassword
                    });

                default:
                    return (404, new JsonObject { ["error"] = "Not found: " + path });
            }
        }

        private string OpenVpnConfig(System.Collections.Generic.IEnumerable<string> remotes)
        {
            var lines = new[] { (string)_data["openVpnConfigHeader"] }.Concat(remotes.Select(ip => "remote " + ip));
            return string.Join("\n", lines) + "\n";
        }

        private static (int, JsonNode) Ok(JsonNode result)
        {
            return (200, new JsonObject { ["result"] = result });
        }

        private static string NewSecret()
        {
            return Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
        }
    }
}
