/*
 * Adds a MedicalSummaryId to the members inherited from TrackUserSettingOperation.
 */
namespace ZenteTo.Models
{
    public class MedicalSummary : TrackUserSettingOperation
    {
        public int MedicalSummaryId { get; set; }
    }
}
