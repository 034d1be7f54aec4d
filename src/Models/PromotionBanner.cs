/*
 * Banner record holding an image URL and a PromotionType, plus the inherited audit fields.
 */
namespace ZenteTo.Models
{
    public class PromotionBanner : TrackUserSettingOperation
    {
        public int PromotionBannerId { get; set; }
        public string ImageUrl { get; set; }
        public PromotionType PromotionType { get; set; }
    }
}
