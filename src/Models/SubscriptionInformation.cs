/*
 * Flat subscription request or summary: plan and fee ids, fee, currency, subscriber count, total,
 * payer and payment state.
 */
using System.Collections.Generic;

namespace ZenteTo.Models
{
    public class SubscriptionInformation
    {
        public int NumberOfMonths { get; set; }
        public decimal Fee { get; set; }
        public string Currency { get; set; }
        public int NumberOfSubscribers { get; set; }
        /// <summary>
        /// TotalFee is stored separately; nothing here derives it from Fee and NumberOfSubscribers.
        /// </summary>
        public decimal TotalFee { get; set; }
        public int SubscriptionPlanId { get; set; }
        public int SubscriptionPlanFeeId { get; set; }
        public string PayerUserId { get; set; }
        public PaymentMethod? PaymentMethod { get; set; }
        public TransactionStatus TransactionStatus { get; set; }
        public bool IsAnnualSubscription { get; set; }
        public UserSubscriptionStatus Status { get; set; }
        /// <summary>
        /// Null until assigned, so callers set a list before adding users.
        /// </summary>
        public List<string> SubscribingUsers { get; set; }
    }
}
