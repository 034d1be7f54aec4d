using System;

namespace ZenteTo.Models
{
    /// <summary>
    /// Package catalogue entry priced in local currency and in USD; Index may be null.
    /// </summary>
    public class MedicalPackage : TrackUserSettingOperation
    {
        public int MedicalPackageId { get; set; }
        public string Title { get; set; }
        public decimal Price { get; set; }
        public decimal PriceInUSD { get; set; }
        public int? Index { get; set; }
    }
}
