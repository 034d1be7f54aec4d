using System;

namespace ZenteTo.Models
{
    /// <summary>
    /// A bank deposit made for a subscription or a package payment; the other payment id stays 0.
    /// </summary>
    public class BankPayment
    {
        public int BankId { get; set; }
        public string DepositedBy { get; set; }
        public string TransactionId { get; set; }
        public DateTime DepositeDate { get; set; }
        public int UserSubscriptionPaymentId { get; set; }
        public int UserMedicalPackagePaymentId { get; set; }
    }
}
