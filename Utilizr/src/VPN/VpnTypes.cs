/*
 * Shared VPN value types: the provider and tunnel type, OpenVPN's transport, a user name with its
 * password held as a SecureString, a hostname with its IP address, and an address-and-mask pair
 * laid out for native calls.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace Utilizr.VPN
{
    public enum ServiceProvider
    {
        Fenrivan,
        Dalrotia
    }

    public enum ConnectionType
    {
        IKEv2,
        OpenVPN
    }

    public enum OpenVpnProtocol
    {
        UDP,
        TCP
    }

    public class UserPass
    {
        public string UserName { get; }
        public SecureString Password { get; }

        public UserPass(string userName, SecureString password)
        {
            UserName = userName;
            Password = password;
        }
    }

    public class HostEntry
    {
        public string Hostname { get; }
        public string IpAddress { get; }

        public HostEntry(string hostname, string ipAddress)
        {
            Hostname = hostname;
            IpAddress = ipAddress;
        }
    }

    /// <summary>
    /// An address and mask as the firewall filter takes them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ADDR_AND_MASK
    {
        /// <summary>
        /// Sequential layout with CharSet.Unicode marshals both strings as UTF-16 string pointers
        /// in this field order.
        /// </summary>
        public string szIpAddr;
        public string szMask;
    }
}
