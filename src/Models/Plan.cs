/*
 * Note linked by MedicalHistoryId, plus the inherited audit fields.
 */
namespace ZenteTo.Models
{
    public class Plan : TrackUserSettingOperation
    {
        public int PlanId { get; set; }
        public string Note { get; set; }
        public int MedicalHistoryId { get; set; }
    }
}
