// Stands in for Xamarin.Forms.GoogleMaps' Position: a latitude and longitude in degrees.
namespace Xamarin.Forms.GoogleMaps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override string ToString()
        {
            return Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " +
                   Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
