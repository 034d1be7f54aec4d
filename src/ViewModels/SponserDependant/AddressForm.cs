namespace ZenteTo.ViewModels.SponserDependant
{
    /// <summary>
    /// The address fields of the family member form.
    /// </summary>
    public class AddressForm
    {
        public string Region { get; set; }
        public string Zone { get; set; }
        public string Woreda { get; set; }
        public string HouseNumber { get; set; }
    }
}
