namespace ZenteTo.Models
{
    /// <summary>
    /// One visit record; its vitals, assessments, orders and the rest hang on MedicalHistoryId.
    /// </summary>
    public class MedicalHistory : TrackUserSettingOperation
    {
        public int MedicalHistoryId { get; set; }
    }
}
