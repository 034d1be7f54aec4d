namespace ZenteTo.Models
{
    /// <summary>
    /// A dependant or sponsor as listed to the user; UserId is the account id, PatientId the patient record.
    /// </summary>
    public class DependantInformation
    {
        public int PatientId { get; set; }
        public string UserId { get; set; }
        public string FullName { get; set; }
        public string PhoneNumber { get; set; }
        public string CardNumber { get; set; }
    }
}
