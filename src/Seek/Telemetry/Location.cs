/*
 * Holds a point in degrees and measures the great-circle distance between two points. The distance
 * is found in meters, then converted to kilometers or miles.
 */
using System;

namespace Seek.Telemetry
{
    /// <summary>
    /// A point on the earth in degrees. A new Location (0, 0) stands for "no fix yet".
    /// </summary>
    [Serializable]
    public class Location
    {
        public enum UnitOfLength
        {
            Meters,
            Kilometers,
            Miles
        }

        /// <summary>
        /// Every distance is computed in meters with this radius first, then divided for the chosen
        /// unit.
        /// </summary>
        private const double EarthRadiusMeters = 6371008.8;
        private const double MetersPerMile = 1609.344;

        public double latitude;
        public double longitude;

        public bool IsValid()
        {
            // Rejects exactly (0, 0), and any latitude beyond ±90 or longitude beyond ±180. A real
            // point at (0, 0) also counts as invalid.
            return !(latitude == 0 && longitude == 0) && Math.Abs(latitude) <= 90 && Math.Abs(longitude) <= 180;
        }

        /// <summary>
        /// The great-circle (haversine) distance to other.
        /// </summary>
        public double DistanceTo(Location other, UnitOfLength unit)
        {
            double lat1 = latitude * Math.PI / 180;
            double lat2 = other.latitude * Math.PI / 180;
            double dLat = lat2 - lat1;
            double dLon = (other.longitude - longitude) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            // Math.Min keeps rounding from pushing the square root above 1, which would make Asin
            // return NaN. For example, one degree of latitude gives about 111,195 m.
            double meters = 2 * EarthRadiusMeters * Math.Asin(Math.Min(1, Math.Sqrt(a)));
            switch (unit)
            {
                case UnitOfLength.Kilometers:
                    return meters / 1000;
                case UnitOfLength.Miles:
                    return meters / MetersPerMile;
                // Meters, and any value outside the enum, fall through to here.
                default:
                    return meters;
            }
        }
    }
}
