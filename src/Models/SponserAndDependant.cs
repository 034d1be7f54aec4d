/*
 * Link record joining a SponserId to a DependantId, with the inherited audit fields.
 */
namespace ZenteTo.Models
{
    public class SponserAndDependant : TrackUserSettingOperation
    {
        public int SponserAndDependantId { get; set; }
        public int SponserId { get; set; }
        public int DependantId { get; set; }
    }
}
