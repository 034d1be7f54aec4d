namespace ZenteTo.Models
{
    /// <summary>
    /// The latest app version and the lowest one still allowed, with the store addresses.
    /// </summary>
    public class AppVersion
    {
        public float CurrentVersion { get; set; }
        public float AllowedMinimumVersion { get; set; }
        public string AndroidUrl { get; set; }
        public string IOSUrl { get; set; }
    }
}
