namespace ZenteTo.Models
{
    /// <summary>
    /// Item type of the package pages' Packages collections, which they declare and never fill.
    /// </summary>
    public class Package
    {
    }
}
