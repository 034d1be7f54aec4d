/*
 * One user's subscription to a plan, with its period, month count, annual flag, status and payment
 * id.
 */
using System;

namespace ZenteTo.Models
{
    public class UserSubscription : TrackUserSettingOperation
    {
        public int UserSubscriptionId { get; set; }
        public string UserId { get; set; }
        public int SubscriptionPlanId { get; set; }
        /// <summary>
        /// StartDate defaults to local now at construction, while EndDate stays DateTime.MinValue
        /// until set.
        /// </summary>
        public DateTime StartDate { get; set; } = DateTime.Now;
        public DateTime EndDate { get; set; }
        public int NumberOfMonths { get; set; }
        public bool IsAnnualSubscription { get; set; }
        public UserSubscriptionStatus Status { get; set; }
        public int UserSubscriptionPaymentId { get; set; }
    }
}
