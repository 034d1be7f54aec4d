// Stands in for Xamarin.Forms.GoogleMaps' Distance and MapSpan: a length in meters, and the region
// a map shows (its center and its height and width in degrees).
using System;

namespace Xamarin.Forms.GoogleMaps
{
    public struct Distance
    {
        const double MetersPerKilometer = 1000;
        const double MetersPerMile = 1609.344;

        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromKilometers(double kilometers)
        {
            return new Distance(kilometers * MetersPerKilometer);
        }

        public static Distance FromMiles(double miles)
        {
            return new Distance(miles * MetersPerMile);
        }
    }

    public sealed class MapSpan
    {
        internal const double MetersPerDegreeLatitude = 111320;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        // The square region that holds a circle of the given radius around the center.
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double latitudeDegrees = 2 * radius.Meters / MetersPerDegreeLatitude;
            double cos = Math.Cos(center.Latitude * Math.PI / 180);
            double longitudeDegrees = cos > 1e-9 ? latitudeDegrees / cos : 360;
            return new MapSpan(center, latitudeDegrees, Math.Min(longitudeDegrees, 360));
        }

        public override string ToString()
        {
            return Center + " (" + LatitudeDegrees.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture) + "° x " +
                   LongitudeDegrees.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture) + "°)";
        }
    }
}
