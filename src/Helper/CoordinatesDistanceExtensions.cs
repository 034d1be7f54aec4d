using System;

namespace ZenteTo.Helper
{
    public static class CoordinatesDistanceExtensions
    {
        /// <summary>
        /// Defaults to kilometres.
        /// </summary>
        public static double DistanceTo(this Coordinates baseCoordinates, Coordinates targetCoordinates)
        {
            return DistanceTo(baseCoordinates, targetCoordinates, UnitOfLength.Kilometers);
        }

        /// <summary>
        /// Uses the spherical law of cosines; the distance is computed in statute miles and then
        /// converted.
        /// </summary>
        public static double DistanceTo(this Coordinates baseCoordinates, Coordinates targetCoordinates, UnitOfLength unitOfLength)
        {
            var baseRad = Math.PI * baseCoordinates.Latitude / 180;
            var targetRad = Math.PI * targetCoordinates.Latitude / 180;
            var theta = baseCoordinates.Longitude - targetCoordinates.Longitude;
            var thetaRad = Math.PI * theta / 180;

            double dist =
                Math.Sin(baseRad) * Math.Sin(targetRad) + Math.Cos(baseRad) *
                Math.Cos(targetRad) * Math.Cos(thetaRad);
            // Rounding can push the cosine just past 1 (or -1) for the same or opposite points,
            // where Acos gives NaN, so it is kept within range.
            dist = Math.Acos(Math.Max(-1, Math.Min(1, dist)));

            // Radians to degrees, then 60 nautical miles per degree times 1.1515 statute miles
            // each, so 1 degree is about 69.09 miles.
            dist = dist * 180 / Math.PI;
            dist = dist * 60 * 1.1515;

            return unitOfLength.ConvertFromMiles(dist);
        }
    }
}
