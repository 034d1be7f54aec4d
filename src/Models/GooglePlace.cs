namespace ZenteTo.Models
{
    /// <summary>
    /// Position of a chosen place.
    /// </summary>
    public class GooglePlace
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
