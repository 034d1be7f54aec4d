namespace ZenteTo.ViewModels.SponserDependant
{
    /// <summary>
    /// The fields of the family member form that the edit page binds.
    /// </summary>
    public class FamilyMemberForm
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Phone { get; set; }
        public string Relation { get; set; }
        public AddressForm AddressModel { get; set; } = new AddressForm();
        public string KnownAllergy { get; set; }
        public string ChronicIllness { get; set; }
        public bool IsBloodDonor { get; set; }
        public bool IsAnonymousBlood { get; set; }
    }
}
