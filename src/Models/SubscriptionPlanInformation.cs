/*
 * Plan listing with monthly and yearly fees in two currencies, a yearly discount rate and a chosen
 * price.
 */
namespace ZenteTo.Models
{
    public class SubscriptionPlanInformation
    {
        public int SubscriptionPlanId { get; set; }
        public int SubscriptionPlanFeeId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public decimal FeeInETB { get; set; }
        public decimal FeeInUSD { get; set; }
        public decimal YearlyFeeInETB { get; set; }
        public decimal YearlyFeeInUSD { get; set; }
        public decimal YearlyDiscountRate { get; set; }
        /// <summary>
        /// SelectedPrice and SelectedCurrency are plain settable values; nothing here copies them
        /// from the fee fields.
        /// </summary>
        public decimal SelectedPrice { get; set; }
        public string SelectedCurrency { get; set; }
    }
}
