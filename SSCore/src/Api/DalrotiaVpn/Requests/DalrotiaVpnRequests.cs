using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Utilizr;
using Utilizr.Conversion;
using Utilizr.Geo;

namespace SSCore.Api.DalrotiaVpn.Requests
{
    public class RegionsResult
    {
        public List<MergedVpnRegion> Regions { get; set; }
        public GeoLocation Location { get; set; }
    }

    /// <summary>
    /// The regions and where the VPN API places the caller; the closest region is marked nearest.
    /// </summary>
    public class GetRegionsRequest : ApiRequest<RegionsResult>
    {
        public override string Path => "regions";

        protected internal override void OnSuccess(RegionsResult result)
        {
            var nearest = result.Location == null
                ? null
                : result.Regions.OrderBy(p => result.Location.DistanceKmTo(new GeoLocation { Latitude = p.Latitude, Longitude = p.Longitude })).FirstOrDefault();

            result.Regions.ForEach(p => p.IsNearest = ReferenceEquals(p, nearest));
            Loadable<VpnRegionList>.Instance.Update(result.Regions, DateTime.UtcNow.ToUnixTimestamp());
        }
    }

    public class LicenceResult
    {
        public string AccessToken { get; set; }
    }

    /// <summary>
    /// Asks the VPN API to accept the stored token for a device. On acceptance the token counts
    /// as authorised and the VPN API client sends the access token it issued and the device id.
    /// </summary>
    public class LicenceRequest : ApiRequest<LicenceResult>
    {
        public string DeviceId { get; }
        public Version ApplicationVersion { get; }

        public LicenceRequest(string deviceId, Version applicationVersion)
        {
            DeviceId = deviceId;
            ApplicationVersion = applicationVersion;
        }

        public override string Path => "licence";

        public override HttpMethod Method => HttpMethod.Post;

        public override object Body => new
        {
            DeviceId,
            Token = Loadable<ApiCredentials>.Instance.EncryptedDalrotiaVpnToken,
            ApplicationVersion = ApplicationVersion?.ToString()
        };

        protected internal override void OnSuccess(LicenceResult result)
        {
            Loadable<ApiCredentials>.Instance.EncryptedDalrotiaVpnTokenAuth = true;
            Loadable<ApiCredentials>.SaveInstance();

            if (Client is VpnApiClient vpnApiClient)
            {
                vpnApiClient.AccessToken = result.AccessToken;
                vpnApiClient.DeviceId = DeviceId;
            }
        }
    }
}
