/*
 * Calls the Google Maps web service for place autocomplete, place details and directions, and maps
 * the JSON replies onto app models. Every request goes through GetJsonAsync, which appends the API
 * key and turns any failure into null. Each public method then handles that null reply in its own
 * way.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZenteTo.Models;

namespace ZenteTo.Services
{
    /// <summary>
    /// Place search, place details and directions from the maps web service at BaseUrl.
    /// </summary>
    public class GoogleMapsApiService
    {
        /// <summary>
        /// BaseUrl and ApiKey are static and writable, so a change applies to every instance and
        /// every later call.
        /// </summary>
        public static string BaseUrl = "https://maps.googleapis.com/maps/api";

        public static string ApiKey = "";

        private static readonly HttpClient client = new HttpClient();

        private static async Task<JObject> GetJsonAsync(string route)
        {
            try
            {
                // The key is appended with an ampersand, so every route passed in must already
                // contain a query string.
                return JObject.Parse(await client.GetStringAsync(BaseUrl + route + "&key=" + Uri.EscapeDataString(ApiKey ?? "")));
            }
            catch
            {
                return null;
            }
        }

        public async Task<GooglePlaceAutoCompleteResult> GetPlaces(string text)
        {
            var json = await GetJsonAsync("/place/autocomplete?input=" + Uri.EscapeDataString(text ?? ""));
            // When the call fails or the reply has no predictions array, AutoCompletePlaces ends
            // up null rather than an empty list.
            var predictions = json?["predictions"] as JArray;
            return new GooglePlaceAutoCompleteResult
            {
                AutoCompletePlaces = predictions?.Select(p => new GooglePlaceAutoCompletePrediction
                {
                    PlaceId = (string)p["place_id"],
                    StructuredFormatting = new StructuredFormatting
                    {
                        MainText = (string)p["structured_formatting"]?["main_text"],
                        SecondaryText = (string)p["structured_formatting"]?["secondary_text"]
                    }
                }).ToList()
            };
        }

        public async Task<GooglePlace> GetPlaceDetails(string placeId)
        {
            var json = await GetJsonAsync("/place/details?placeid=" + Uri.EscapeDataString(placeId ?? ""));
            var location = json?["result"]?["geometry"]?["location"];
            // Returns null when the reply, its result or its location object is missing.
            if (location == null || location.Type != JTokenType.Object)
            {
                return null;
            }
            return new GooglePlace { Latitude = (double)location["lat"], Longitude = (double)location["lng"] };
        }

        public async Task<GoogleDirection> GetDirections(string originLatitude, string originLongitude, string destinationLatitude, string destinationLongitude)
        {
            // Each coordinate pair is joined as latitude,longitude and escaped, so 9.0 and 38.7
            // become origin=9.0%2C38.7.
            var json = await GetJsonAsync("/directions?origin=" + Uri.EscapeDataString(originLatitude + "," + originLongitude)
                + "&destination=" + Uri.EscapeDataString(destinationLatitude + "," + destinationLongitude));
            // The whole reply is mapped onto GoogleDirection; a failed call gives an empty
            // GoogleDirection rather than null.
            return json?.ToObject<GoogleDirection>() ?? new GoogleDirection();
        }
    }
}
