namespace ZenteTo.Models
{
    /// <summary>
    /// Position of one HCP who is currently on duty.
    /// </summary>
    public class ActiveHcp
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
