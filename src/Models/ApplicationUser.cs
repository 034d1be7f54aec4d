/*
 * Carries an account's id, names, email and phone as plain settable properties, plus
 * ForcePasswordChange; nothing here checks the phone format.
 */
namespace ZenteTo.Models
{
    /// <summary>
    /// An account; PhoneNumber reads "+countrycode-number".
    /// </summary>
    public class ApplicationUser
    {
        public string Id { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public bool ForcePasswordChange { get; set; }
    }
}
