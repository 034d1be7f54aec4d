/*
 * Drug order for one medical history, mostly free-text strings, plus the inherited audit fields.
 */
namespace ZenteTo.Models
{
    public class Prescription : TrackUserSettingOperation
    {
        public int PrescriptionId { get; set; }
        public string DrugName { get; set; }
        public string Strength { get; set; }
        public string DosageForm { get; set; }
        public string Dose { get; set; }
        public string Frequency { get; set; }
        /// <summary>
        /// Duration is an integer paired with the DurationUnit enum below.
        /// </summary>
        public int Duration { get; set; }
        public DurationUnit DurationUnit { get; set; }
        public string Quantity { get; set; }
        public string Volume { get; set; }
        public string UsageInstruction { get; set; }
        public string Remark { get; set; }
        public int MedicalHistoryId { get; set; }
        /// <summary>
        /// Nullable, so an unset Count stays null rather than zero.
        /// </summary>
        public int? Count { get; set; }
    }
}
