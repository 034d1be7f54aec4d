/*
 * Groups a verification code, user id and new password as strings.
 */
namespace ZenteTo.Models
{
    public class SetNewPassword
    {
        public string verificationCode { get; set; }
        public string userId { get; set; }
        public string password { get; set; }
    }
}
