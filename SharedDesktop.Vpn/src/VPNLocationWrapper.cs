/*
 * Wraps a VpnLocation as an IVpnServer for server lists, exposing its translated name, flag path,
 * per-node hostnames and addresses, favourite state and a sort key. The sort key puts a prefix
 * before the display name to group the nearest location and favourites. IsFavourite and
 * InvalidateLocale raise change notifications for the properties that derive from them.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using SSCore;
using SSCore.Api.Requests;
using StringResources;
using Utilizr;
using Utilizr.Geo;

namespace SharedDesktop.Vpn
{
    [DebuggerDisplay("(Name={Name},IsFavourite={IsFavourite})")]
    public class VPNLocationWrapper : INotifyPropertyChanged, IVpnServer
    {
        private bool _isFavourite;

        public event PropertyChangedEventHandler PropertyChanged;

        public VpnLocation VpnLocation { get; }

        public string Name => VpnLocation.LocationName;
        public string DisplayName => GetText.L._(Name);
        public string DisplayNameUpper => DisplayName.ToUpper();

        public string CountryCode => VpnLocation.CountryCode;

        /// <summary>
        /// This is null when the location has no NodeData; otherwise it holds one hostname per
        /// node, in node order.
        /// </summary>
        public string[] Ikev2Hostnames => VpnLocation.NodeData?.Select(p => p.Hostname)?.ToArray();

        public string[] OpenVpnIpAddresses => VpnLocation.NodeData?.Select(p => p.OpenVpnIP)?.ToArray();

        /// <summary>
        /// The flag path is a string-table prefix followed by the country code and ".png".
        /// </summary>
        public string Flag => StringTable.LookupString615() + CountryCode + ".png";

        public bool IsFavourite
        {
            get => _isFavourite;
            set
            {
                _isFavourite = value;
                OnPropertyChanged(nameof(IsFavourite), nameof(SortAscValue));
            }
        }

        public bool IsNearest
        {
            get
            {
                var userLocation = Loadable<User.Details>.Instance.VpnUserLocation;
                if (userLocation == null)
                    return false;

                // This is computed on every read against the shared location list, with no
                // caching, and it matches the location by Equals.
                return Loadable<VpnLocationList>.Instance.GetNearestServer(userLocation).Equals(VpnLocation);
            }
        }

        public string Id => VpnLocation.Hostname;

        /// <summary>
        /// The prefixes are "0-" for the nearest location when not a favourite, "1-" for the
        /// nearest location when it is a favourite, "2-" for any other favourite, and none
        /// otherwise. For example, a nearest favourite shown as "Paris" yields "1-Paris".
        /// </summary>
        public string SortAscValue
        {
            get
            {
                if (Loadable<User.Details>.Instance.VpnUserLocation != null && IsNearest)
                {
                    if (!IsFavourite)
                    {
                        return "0-" + DisplayName;
                    }

                    return "1-" + DisplayName;
                }

                if (IsFavourite)
                {
                    return "2-" + DisplayName;
                }

                return DisplayName;
            }
        }

        public VPNLocationWrapper(VpnLocation vpnLocation, System.Collections.Generic.IList<string> favouriteServers)
        {
            VpnLocation = vpnLocation;

            // Favourites are matched against Id, which is the location's Hostname. A null list
            // leaves the wrapper as not a favourite.
            IsFavourite = favouriteServers?.Contains(Id) ?? false;
        }

        public void InvalidateLocale(string ietfLanguageTag)
        {
            // Raises notifications for every name-derived property so that bindings re-read
            // DisplayName through GetText.
            OnPropertyChanged(nameof(Name), nameof(DisplayName), nameof(DisplayNameUpper), nameof(SortAscValue));
        }

        /// <summary>
        /// Raises one PropertyChanged event per name, in the order given.
        /// </summary>
        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var name in propertyNames)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
