namespace ZenteTo.Models
{
    /// <summary>
    /// Up to four extra phone numbers of a patient.
    /// </summary>
    public class AdditionalContact
    {
        public int AdditionalContactId { get; set; }
        public string PhoneNumberOne { get; set; }
        public string PhoneNumberTwo { get; set; }
        public string PhoneNumberThree { get; set; }
        public string PhoneNumberFour { get; set; }
    }
}
