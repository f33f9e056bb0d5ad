using System.Net.Http;
using System.Net.Http.Headers;
using Utilizr;

namespace SSCore.Api.DalrotiaVpn
{
    /// <summary>
    /// Client of the Dalrotia VPN API. Once the API has accepted a device it sends that device's
    /// token and id with every request.
    /// </summary>
    public class VpnApiClient : APIClient
    {
        public string AccessToken { get; set; }
        public string DeviceId { get; set; }

        public VpnApiClient() : this(Loadable<Config>.Instance.VpnApiBaseUrl)
        {
        }

        public VpnApiClient(string baseUrl) : base(baseUrl)
        {
        }

        protected override void AddHeaders(HttpRequestMessage message)
        {
            if (!AccessToken.IsNullOrEmpty())
                message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", AccessToken);
            if (!DeviceId.IsNullOrEmpty())
                message.Headers.Add("X-Device-Id", DeviceId);
        }
    }
}
