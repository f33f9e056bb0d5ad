using System;
using System.Security;
using Utilizr;

namespace SSCore
{
    /// <summary>
    /// The stored sign-in key and the VPN secrets the account and VPN APIs hand out.
    /// </summary>
    public class ApiCredentials : Loadable<ApiCredentials>
    {
        /// <summary>
        /// Starts from the SECURITY_API_KEY environment variable when it is set.
        /// </summary>
        public string ApiKey { get; set; } = Environment.GetEnvironmentVariable("SECURITY_API_KEY");

        public string DalrotiaVpnUser { get; set; }
        public string EncryptedDalrotiaVpnToken { get; set; }
        /// <summary>
        /// Unix timestamp, seconds.
        /// </summary>
        public long EncryptedDalrotiaVpnTokenExpires { get; set; }
        /// <summary>
        /// True once the VPN API has accepted the token for this device.
        /// </summary>
        public bool EncryptedDalrotiaVpnTokenAuth { get; set; }

        public string EncryptedFenrivanVpnPassword { get; set; }
        public string EncryptedFenrivanVpnIkevPassword { get; set; }

        public SecureString VpnPasswordFenrivan()
        {
            return EncryptedFenrivanVpnPassword.ToSecureString();
        }

        public SecureString VpnIkevPasswordFenrivan()
        {
            return EncryptedFenrivanVpnIkevPassword.ToSecureString();
        }
    }
}
