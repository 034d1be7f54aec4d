namespace ZenteTo.Models
{
    /// <summary>
    /// A card payment for either a subscription payment or a package payment; the other id stays 0.
    /// </summary>
    public class StripeInformation
    {
        public string CardNumber { get; set; }
        public string Currency { get; set; }
        public long ExpirationMonth { get; set; }
        public long ExpirationYear { get; set; }
        public string CVC { get; set; }
        public string FullName { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string PostalCode { get; set; }
        public string State { get; set; }
        public int UserSubscriptionPaymentId { get; set; }
        public int UserPackagePaymentId { get; set; }
    }
}
