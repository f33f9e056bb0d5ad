/*
 * Keeps the saved VPN locations. Update replaces the list, saves it and raises LocationsUpdated.
 * GetNearestServer picks the location at the least great-circle distance from a point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SSCore.Api.Requests;
using Utilizr;
using Utilizr.Geo;

namespace SSCore
{
    public class VpnLocationList : Loadable<VpnLocationList>
    {
        public event EventHandler LocationsUpdated;

        public List<VpnLocation> Locations { get; set; } = new List<VpnLocation>();

        /// <summary>
        /// The location closest to the given point; null when there are none.
        /// </summary>
        public VpnLocation GetNearestServer(GeoLocation userLocation)
        {
            // OrderBy is stable, so among equally distant locations the earliest in the list wins,
            // and an empty list gives null through FirstOrDefault.
            return Locations.OrderBy(p => userLocation.DistanceKmTo(p.Location)).FirstOrDefault();
        }

        public void Update(List<VpnLocation> locations)
        {
            Locations = locations;
            // The list passed in is stored as given, and it is saved before the event is raised,
            // so handlers see the saved state; if Save throws, no event is raised.
            Save();
            LocationsUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
