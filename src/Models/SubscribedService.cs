/*
 * One paid subscription entry: fee, period, plan fee id, payment method and transaction status.
 */
using System;

namespace ZenteTo.Models
{
    public class SubscribedService : TrackUserSettingOperation
    {
        public int SubscribedServiceId { get; set; }
        public decimal Fee { get; set; }
        /// <summary>
        /// Both dates default to local now at construction, so an untouched object has a
        /// zero-length period.
        /// </summary>
        public DateTime StartDate { get; set; } = DateTime.Now;
        public DateTime EndDate { get; set; } = DateTime.Now;
        public int SubscriptionPlanFeeId { get; set; }
        public PaymentMethod? PaymentMethod { get; set; }
        public TransactionStatus TransactionStatus { get; set; }
    }
}
