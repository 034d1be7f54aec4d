namespace ZenteTo.Models
{
    /// <summary>
    /// Shown by name after a prescription's Duration, e.g. "5 Days".
    /// </summary>
    public enum DurationUnit
    {
        Days,
        Weeks,
        Months
    }
}
