namespace ZenteTo.Models
{
    /// <summary>
    /// Request payload; Newtonsoft.Json writes medicalServiceRequest in lowercase, as declared.
    /// </summary>
    public class MedicalRequestInformation
    {
        public MedicalServiceRequest medicalServiceRequest { get; set; }
        public int NumberOfVisit { get; set; }
    }
}
