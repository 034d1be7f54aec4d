/*
 * Marks a subscription In_Active, which is 0 and the default, or Active, which is 1.
 */
namespace ZenteTo.Models
{
    public enum UserSubscriptionStatus
    {
        In_Active,
        Active
    }
}
