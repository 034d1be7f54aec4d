/*
 * Payment for a user subscription: fee, currency, subscriber count, total, plan fee id, method,
 * payer and transaction status.
 */
namespace ZenteTo.Models
{
    public class UserSubscriptionPayment : TrackUserSettingOperation
    {
        public int UserSubscriptionPaymentId { get; set; }
        public decimal Fee { get; set; }
        public string Currency { get; set; }
        public int NumberOfSubscribers { get; set; }
        /// <summary>
        /// TotalFee is stored as given; nothing here multiplies Fee by NumberOfSubscribers.
        /// </summary>
        public decimal TotalFee { get; set; }
        public int SubscriptionPlanFeeId { get; set; }
        public PaymentMethod? PaymentMethod { get; set; }
        public string PayerUserId { get; set; }
        public TransactionStatus TransactionStatus { get; set; }
    }
}
