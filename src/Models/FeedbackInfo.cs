namespace ZenteTo.Models
{
    /// <summary>
    /// The patient's feedback and star rating for the HCP of one completed visit.
    /// </summary>
    public class FeedbackInfo
    {
        public int MedicalHistoryId { get; set; }
        public string HCPfullName { get; set; }
        public string MedicalServiceName { get; set; }
        public string Photo { get; set; }
        public string Qualification { get; set; }
        public string Feedback { get; set; }
        public int Rating { get; set; }
    }
}
