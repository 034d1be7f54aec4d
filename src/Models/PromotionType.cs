/*
 * Declares the PromotionType enum, which has no named members.
 */
namespace ZenteTo.Models
{
    public enum PromotionType
    {
    }
}
