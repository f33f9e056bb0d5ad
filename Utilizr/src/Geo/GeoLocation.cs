/*
 * A point in degrees that can measure its great-circle distance to another point.
 */
using System;

namespace Utilizr.Geo
{
    public class GeoLocation
    {
        private const double EarthRadiusKm = 6371.0;

        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>
        /// Great-circle (haversine) distance in kilometres.
        /// </summary>
        public double DistanceKmTo(GeoLocation other)
        {
            double rad(double deg) => deg * Math.PI / 180.0;

            var dLat = rad(other.Latitude - Latitude);
            var dLon = rad(other.Longitude - Longitude);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                    + Math.Cos(rad(Latitude)) * Math.Cos(rad(other.Latitude)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            // Two points on the equator one degree of longitude apart give a ≈ 7.6e-5 and about
            // 111.2 km. Min(1, …) keeps Asin defined when rounding lifts √a just above 1 for
            // nearly opposite points.
            return 2 * EarthRadiusKm * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }
    }
}
