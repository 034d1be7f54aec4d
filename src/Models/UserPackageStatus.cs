namespace ZenteTo.Models
{
    /// <summary>
    /// A package is In_Active from purchase until its payment is approved.
    /// </summary>
    public enum UserPackageStatus
    {
        In_Active,
        Active
    }
}
