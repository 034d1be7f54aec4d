/*
 * Pairs the current and new password; ApiServices.ChangePassword posts it as the JSON body.
 */
namespace ZenteTo.Models
{
    public class ChangePassword
    {
        public string CurrentPassword { get; set; }
        public string NewPassword { get; set; }
    }
}
