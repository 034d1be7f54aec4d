using System;

namespace ZenteTo.Models
{
    /// <summary>
    /// Sign-up data; verificationCode is written in lowercase, as declared, and set once the SMS code is typed.
    /// </summary>
    public class RegistrationModel
    {
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Country { get; set; }
        public string Gender { get; set; }
        public DateTime DateOfBirth { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string UserId { get; set; }
        public string verificationCode { get; set; }
    }
}
