/*
 * Holds a latitude and longitude set once in the constructor; the private setters keep them
 * unchanged outside the class.
 */
namespace ZenteTo.Helper
{
    /// <summary>
    /// A point in degrees.
    /// </summary>
    public class Coordinates
    {
        public double Latitude { get; private set; }
        public double Longitude { get; private set; }

        public Coordinates(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }
    }
}
