/*
 * Settings held through Loadable, with the OpenVPN port defaulting to 1194.
 */
using Utilizr;

namespace SSCore
{
    public class Settings : Loadable<Settings>
    {
        public int OpenVpnPort { get; set; } = 1194;
    }
}
