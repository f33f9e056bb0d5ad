using System;
using Utilizr;

namespace SSCore
{
    /// <summary>
    /// Brand and service addresses. The base URLs start from the SECURITY_API_URL,
    /// SECURITY_VPN_API_URL and SECURITY_WEBSITE_URL environment variables when they are set.
    /// </summary>
    public class Config : Loadable<Config>
    {
        public string BrandDisplayName { get; set; } = "Security";

        public string ApiBaseUrl { get; set; } = Setting("SECURITY_API_URL", "http://localhost:8787/api/");

        public string VpnApiBaseUrl { get; set; } = Setting("SECURITY_VPN_API_URL", "http://localhost:8787/vpnapi/");

        public string WebsiteBaseUrl { get; set; } = Setting("SECURITY_WEBSITE_URL", "http://localhost:8787/web/");

        private static string Setting(string variable, string fallback)
        {
            var value = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
    }
}
