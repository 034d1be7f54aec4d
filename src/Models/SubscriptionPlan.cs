/*
 * Named subscription plan with status, description and a discount rate for other services, plus
 * audit fields.
 */
namespace ZenteTo.Models
{
    public class SubscriptionPlan : TrackUserSettingOperation
    {
        public int SubscriptionPlanId { get; set; }
        public SubscriptionPlanStatus Status { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public decimal OtherServiceDiscountRate { get; set; }
    }
}
