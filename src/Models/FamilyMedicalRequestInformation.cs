namespace ZenteTo.Models
{
    /// <summary>
    /// Request payload for a family member; familyMedicalServiceRequest is written in lowercase, as declared.
    /// </summary>
    public class FamilyMedicalRequestInformation
    {
        public FamilyMemberMedicalServiceRequest familyMedicalServiceRequest { get; set; }
        public int NumberOfVisit { get; set; }
    }
}
