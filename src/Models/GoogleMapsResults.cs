using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZenteTo.Models
{
    /// <summary>
    /// Place suggestions for a typed text.
    /// </summary>
    public class GooglePlaceAutoCompleteResult
    {
        public List<GooglePlaceAutoCompletePrediction> AutoCompletePlaces { get; set; }
    }

    /// <summary>
    /// Routes between two points, as the directions service answers them.
    /// </summary>
    public class GoogleDirection
    {
        [JsonProperty("routes")]
        public List<GoogleDirectionRoute> Routes { get; set; }
    }

    public class GoogleDirectionRoute
    {
        [JsonProperty("overview_polyline")]
        public GoogleDirectionPolyline OverviewPolyline { get; set; }
    }

    /// <summary>
    /// The whole route as one encoded polyline.
    /// </summary>
    public class GoogleDirectionPolyline
    {
        [JsonProperty("points")]
        public string Points { get; set; }
    }
}
