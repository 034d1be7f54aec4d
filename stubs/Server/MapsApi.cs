// Stands in for the outside map services the app calls: place search and place details over the seed's
// places (the app's GoogleMapsApiService at /maps), and directions as the straight line between two points
// with the duration from the distance at a fixed speed (Google-style at /maps/directions, MapBox-style
// at /mapbox/directions, the app's MapBoxApiServices).
using System.Globalization;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Server
{
    public partial class State
    {
        public List<Place> Places { get; set; } = new List<Place>();
    }

    public class Place
    {
        public string PlaceId { get; set; }
        public string MainText { get; set; }
        public string SecondaryText { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public static class MapsApi
    {
        // Driving speed that turns a distance into minutes.
        public const double SpeedKmh = 30;

        public static void Map(IEndpointRouteBuilder app, State state)
        {
            app.MapGet("/maps/place/autocomplete", (HttpContext ctx) =>
            {
                var words = (Http.Query(ctx, "input") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var places = state.Read(() => state.Places.Where(p => words.Length > 0 && words.All(w =>
                    (p.MainText + " " + p.SecondaryText).Contains(w, StringComparison.OrdinalIgnoreCase))).Take(5).ToList());
                return Http.Json(new JObject
                {
                    ["predictions"] = new JArray(places.Select(p => new JObject
                    {
                        ["place_id"] = p.PlaceId,
                        ["structured_formatting"] = new JObject { ["main_text"] = p.MainText, ["secondary_text"] = p.SecondaryText },
                    })),
                    ["status"] = places.Count > 0 ? "OK" : "ZERO_RESULTS",
                });
            });

            app.MapGet("/maps/place/details", (HttpContext ctx) =>
            {
                var id = Http.Query(ctx, "placeid");
                var place = state.Read(() => state.Places.FirstOrDefault(p => p.PlaceId == id));
                if (place == null)
                    return Http.Json(new JObject { ["status"] = "NOT_FOUND" });
                // Only place_id, name and location come back; Google's details result also carries
                // fields such as formatted_address.
                return Http.Json(new JObject
                {
                    ["result"] = new JObject
                    {
                        ["place_id"] = place.PlaceId,
                        ["name"] = place.MainText,
                        ["geometry"] = new JObject { ["location"] = new JObject { ["lat"] = place.Latitude, ["lng"] = place.Longitude } },
                    },
                    ["status"] = "OK",
                });
            });

            app.MapGet("/maps/directions", (HttpContext ctx) =>
            {
                // Origin and destination must each be a "lat,lng" pair here, else INVALID_REQUEST;
                // Google also takes an address or a place ID.
                if (!LatLng(Http.Query(ctx, "origin"), out var oLat, out var oLng)
                    || !LatLng(Http.Query(ctx, "destination"), out var dLat, out var dLng))
                    return Http.Json(new JObject { ["routes"] = new JArray(), ["status"] = "INVALID_REQUEST" });
                // The route carries only overview_polyline, with no legs, so no distance or
                // duration; Google gives both in each route's legs.
                return Http.Json(new JObject
                {
                    ["routes"] = new JArray(new JObject
                    {
                        ["overview_polyline"] = new JObject { ["points"] = Encode(new[] { (oLat, oLng), (dLat, dLng) }) },
                    }),
                    ["status"] = "OK",
                });
            });

            // {fromLng},{fromLat};{toLng},{toLat}
            app.MapGet("/mapbox/directions/{coordinates}", (string coordinates) =>
            {
                var ends = coordinates.Split(';');
                if (ends.Length != 2 || !LngLat(ends[0], out var fLat, out var fLng) || !LngLat(ends[1], out var tLat, out var tLng))
                    return Results.Text(new JObject { ["code"] = "InvalidInput", ["message"] = "Two lng,lat pairs are needed." }.ToString(),
                        "application/json", statusCode: 422);
                var meters = RequestApi.DistanceKm(fLat, fLng, tLat, tLng) * 1000;
                // The geometry is always GeoJSON, with no legs or waypoints; Mapbox sends an
                // encoded polyline unless geometries=geojson is asked for.
                return Http.Json(new JObject
                {
                    ["routes"] = new JArray(new JObject
                    {
                        ["geometry"] = new JObject
                        {
                            ["type"] = "LineString",
                            ["coordinates"] = new JArray(new JArray(fLng, fLat), new JArray(tLng, tLat)),
                        },
                        ["distance"] = meters,
                        ["duration"] = Seconds(meters),
                    }),
                    ["code"] = "Ok",
                });
            });
        }

        static double Seconds(double meters) => meters / (SpeedKmh / 3.6);

        static bool LatLng(string text, out double lat, out double lng)
        {
            lat = lng = 0;
            var parts = (text ?? "").Split(',');
            return parts.Length == 2
                && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lng)
                && Math.Abs(lat) <= 90 && Math.Abs(lng) <= 180;
        }

        static bool LngLat(string text, out double lat, out double lng)
        {
            lat = lng = 0;
            var parts = text.Split(',');
            return parts.Length == 2 && LatLng(parts[1] + "," + parts[0], out lat, out lng);
        }

        // Google's encoded polyline format.
        static string Encode(IEnumerable<(double lat, double lng)> points)
        {
            var text = new StringBuilder();
            long lastLat = 0, lastLng = 0;
            foreach (var (lat, lng) in points)
            {
                long la = (long)Math.Round(lat * 1e5), ln = (long)Math.Round(lng * 1e5);
                Add(text, la - lastLat);
                Add(text, ln - lastLng);
                lastLat = la;
                lastLng = ln;
            }
            return text.ToString();
        }

        static void Add(StringBuilder text, long value)
        {
            value = value < 0 ? ~(value << 1) : value << 1;
            while (value >= 0x20)
            {
                text.Append((char)((0x20 | (value & 0x1f)) + 63));
                value >>= 5;
            }
            text.Append((char)(value + 63));
        }
    }
}
