/*
 * Adds an AssessmentId to the members inherited from TrackUserSettingOperation.
 */
namespace ZenteTo.Models
{
    public class Assessment : TrackUserSettingOperation
    {
        public int AssessmentId { get; set; }
    }
}
