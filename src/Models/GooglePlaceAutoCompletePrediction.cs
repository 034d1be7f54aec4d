namespace ZenteTo.Models
{
    /// <summary>
    /// One place suggestion for typed text; the two lines shown come from StructuredFormatting.
    /// </summary>
    public class GooglePlaceAutoCompletePrediction
    {
        public string PlaceId { get; set; }
        public StructuredFormatting StructuredFormatting { get; set; }
    }
    public class StructuredFormatting
    {
        public string MainText { get; set; }
        public string SecondaryText { get; set; }
    }
}
