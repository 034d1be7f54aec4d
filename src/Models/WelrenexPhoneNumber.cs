/*
 * Stores one phone number string with its id and the audit fields.
 */
namespace ZenteTo.Models
{
    public class WelrenexPhoneNumber : TrackUserSettingOperation
    {
        public int WelrenexPhoneNumberId{ get; set; }
        public string PhoneNumber { get; set; }
    }
}
