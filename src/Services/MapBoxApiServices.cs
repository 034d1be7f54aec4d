using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xamarin.Forms.GoogleMaps;

namespace ZenteTo.Services
{
    /// <summary>
    /// Driving route between two points from the directions service at BaseUrl: the route's positions and
    /// its duration in whole minutes. No route gives an empty list and 0 minutes.
    /// </summary>
    public class MapBoxApiServices
    {
        public static string BaseUrl = "https://api.mapbox.com/directions/v5/mapbox/driving";

        public static string AccessToken = "";

        private static readonly HttpClient client = new HttpClient();

        public async Task<Tuple<List<Position>, int>> GetDirections(string fromLatitude, string fromLongitude, string toLatitude, string toLongitude)
        {
            try
            {
                var url = BaseUrl + "/" + fromLongitude + "," + fromLatitude + ";" + toLongitude + "," + toLatitude
                    + "?geometries=geojson&access_token=" + Uri.EscapeDataString(AccessToken ?? "");
                var route = JObject.Parse(await client.GetStringAsync(url))["routes"]?.FirstOrDefault();
                var positions = route["geometry"]["coordinates"]
                    .Select(c => new Position((double)c[1], (double)c[0])).ToList();
                var minutes = (int)Math.Ceiling((double)route["duration"] / 60);
                return Tuple.Create(positions, minutes);
            }
            catch
            {
                return Tuple.Create(new List<Position>(), 0);
            }
        }
    }
}
