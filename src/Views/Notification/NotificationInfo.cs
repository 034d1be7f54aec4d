/*
 * Carries one notification's id, message, optional creation time and display styling strings.
 */
namespace ZenteTo.Views.Notification
{
    public class NotificationInfo
    {
        public int NotificationId { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Nullable, so a notification may lack a creation time.
        /// </summary>
        public System.DateTime? DateCreated { get; set; }
        public string NotificationStatusColor { get; set; }
        public string Font { get; set; }
        public string Icon { get; set; }
    }
}
