namespace ZenteTo.Models
{
    /// <summary>
    /// The account a password-reset code was sent to, and the code typed back.
    /// </summary>
    public class PhoneVerify
    {
        public string UserId { get; set; }
        public string PhoneNumber { get; set; }
        public string Code { get; set; }
    }
}
