// Stands in for Xamarin.Forms.GoogleMaps' camera types: CameraPosition (target, zoom, bearing,
// tilt), CameraUpdate with its XAML form "latitude, longitude, zoom, bearing, tilt",
// CameraUpdateFactory and the AnimationStatus an animated move answers with.
using System;
using System.Globalization;

namespace Xamarin.Forms.GoogleMaps
{
    public sealed class CameraPosition
    {
        public CameraPosition(Position target, double zoom)
            : this(target, zoom, 0, 0)
        {
        }

        public CameraPosition(Position target, double zoom, double bearing, double tilt)
        {
            Target = target;
            Zoom = zoom;
            Bearing = bearing;
            Tilt = tilt;
        }

        public Position Target { get; }

        public double Zoom { get; }

        public double Bearing { get; }

        public double Tilt { get; }

        public override string ToString()
        {
            return Target + " zoom " + Zoom.ToString(CultureInfo.InvariantCulture);
        }
    }

    [TypeConverter(typeof(CameraUpdateConverter))]
    public sealed class CameraUpdate
    {
        internal CameraUpdate(CameraPosition cameraPosition)
        {
            CameraPosition = cameraPosition;
        }

        public CameraPosition CameraPosition { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition)
        {
            return new CameraUpdate(cameraPosition);
        }
    }

    public enum AnimationStatus
    {
        Canceled,
        Finished
    }

    public class CameraUpdateConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var parts = value?.Split(',');
            // This stub accepts only the five-value form, so "latitude, longitude" or "latitude,
            // longitude, zoom" throws here, while Xamarin.Forms.GoogleMaps also converts those
            // two- and three-value forms into a camera update.
            if (parts == null || parts.Length != 5)
                throw new InvalidOperationException($"Cannot convert \"{value}\" into {typeof(CameraUpdate)}");
            var numbers = new double[5];
            for (int i = 0; i < 5; i++)
                numbers[i] = double.Parse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
            return CameraUpdateFactory.NewCameraPosition(
                new CameraPosition(new Position(numbers[0], numbers[1]), numbers[2], numbers[3], numbers[4]));
        }
    }
}
