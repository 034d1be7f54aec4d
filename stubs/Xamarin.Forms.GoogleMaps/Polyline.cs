// Stands in for Xamarin.Forms.GoogleMaps' Polyline: a line through positions, with its colour and
// width.
using System.Collections.Generic;

namespace Xamarin.Forms.GoogleMaps
{
    public class Polyline
    {
        public IList<Position> Positions { get; } = new List<Position>();

        public Color StrokeColor { get; set; } = Color.Blue;

        public float StrokeWidth { get; set; } = 1f;
    }
}
