using System.Collections.Generic;

namespace ZenteTo.Models
{
    /// <summary>
    /// Package catalogue entry priced in local currency and in USD; Index may be null.
    /// </summary>
    public class PackageInformation : TrackUserSettingOperation
    {
        public int PackageId { get; set; }
        public string Title { get; set; }
        public decimal Price { get; set; }
        public decimal PriceInUSD { get; set; }
        public int? Index { get; set; }
        /// <summary>
        /// The services the package includes, one text each.
        /// </summary>
        public List<string> Items { get; set; }
        public string Descriptions { get; set; }
        /// <summary>
        /// Price and currency chosen from Price and PriceInUSD for the user's phone number.
        /// </summary>
        public decimal SelectedPrice { get; set; }
        public string SelectedCurrency { get; set; }
    }
}
