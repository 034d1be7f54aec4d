namespace ZenteTo.Models
{
    /// <summary>
    /// The provider's own profile; the pages fetch it but read none of its fields.
    /// </summary>
    public class WelrenexProfile
    {
    }
}
