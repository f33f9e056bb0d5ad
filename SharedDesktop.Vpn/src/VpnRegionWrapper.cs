/*
 * Wraps a MergedVpnRegion as an IVpnServer. Each region has exactly one IKEv2 hostname and one
 * OpenVPN address, and its nearest status is taken from the region itself. Favourite state and the
 * sort key follow a prefix scheme that groups the nearest region and favourites ahead of the rest.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using SSCore.Api.DalrotiaVpn;
using StringResources;

namespace SharedDesktop.Vpn
{
    [DebuggerDisplay("(Id={Id},IsFavourite={IsFavourite},IsNearest={VpnRegion.IsNearest})")]
    public class VpnRegionWrapper : INotifyPropertyChanged, IVpnServer
    {
        private bool _isFavourite;

        public event PropertyChangedEventHandler PropertyChanged;

        public MergedVpnRegion VpnRegion { get; }

        public string Id => VpnRegion.Id;
        public string DisplayName => VpnRegion.Name;
        public string DisplayNameUpper => DisplayName.ToUpperInvariant();

        /// <summary>
        /// Always holds a single element, even when the region's hostname is null.
        /// </summary>
        public string[] Ikev2Hostnames => new[] { VpnRegion.Ikev2Hostname };

        public string[] OpenVpnIpAddresses => new[] { VpnRegion.OpenVpnIpAddress };

        public string Flag => StringTable.LookupString615() + CountryCode + ".png";

        /// <summary>
        /// The country code is the first two characters of Id, or the whole Id when it is shorter.
        /// For example, "usny" gives "us" and "u" gives "u".
        /// </summary>
        public string CountryCode => Id.Substring(0, Math.Min(2, Id.Length));

        public bool IsFavourite
        {
            get => _isFavourite;
            set
            {
                _isFavourite = value;
                OnPropertyChanged(nameof(IsFavourite), nameof(SortAscValue));
            }
        }

        public bool IsNearest => VpnRegion.IsNearest;

        /// <summary>
        /// The same prefixes apply as for locations, "0-", "1-" and "2-", but nearness is read from
        /// the region's own flag rather than computed.
        /// </summary>
        public string SortAscValue
        {
            get
            {
                if (VpnRegion.IsNearest)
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

        public VpnRegionWrapper(MergedVpnRegion vpnRegion, System.Collections.Generic.IList<string> favouriteServers)
        {
            VpnRegion = vpnRegion;
            // A null favourites list leaves the region as not a favourite. Matching is by exact
            // region Id.
            IsFavourite = favouriteServers?.Contains(vpnRegion.Id) ?? false;
        }

        public void InvalidateLocale(string lang)
        {
            OnPropertyChanged("Name", nameof(DisplayNameUpper), nameof(SortAscValue));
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
