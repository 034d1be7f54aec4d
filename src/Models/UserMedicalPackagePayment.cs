/*
 * Payment for a medical package: fee, currency, member count, total, method, payer and transaction
 * status.
 */
namespace ZenteTo.Models
{
    public class UserMedicalPackagePayment : TrackUserSettingOperation
    {
        public int UserMedicalPackagePaymentId { get; set; }
        public decimal Fee { get; set; }
        public string Currency { get; set; }
        public int NumberOfMembers { get; set; }
        public decimal TotalFee { get; set; }
        public PaymentMethod? PaymentMethod { get; set; }
        public string PayerUserId { get; set; }
        /// <summary>
        /// Nullable, so a payment with no bank payment record keeps BankPaymentId null.
        /// </summary>
        public int? BankPaymentId { get; set; }
        public string TelebirrPaymentUrl { get; set; }
        public TransactionStatus TransactionStatus { get; set; }
    }
}
