/*
 * Links a SubscriptionPlanId to a MedicalServiceId with a MonthlyVisit count, plus audit fields.
 */
namespace ZenteTo.Models
{
    public class SubscriptionService : TrackUserSettingOperation
    {
        public int SubscriptionServiceId { get; set; }
        public int SubscriptionPlanId { get; set; }
        public int MedicalServiceId { get; set; }
        public int MonthlyVisit { get; set; }
    }
}
