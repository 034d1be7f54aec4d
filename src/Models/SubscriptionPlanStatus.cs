/*
 * Declares the SubscriptionPlanStatus enum, which has no named members.
 */
namespace ZenteTo.Models
{
    public enum SubscriptionPlanStatus
    {
    }
}
