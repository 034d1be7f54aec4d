using System;

namespace ZenteTo.Models
{
    /// <summary>
    /// A message to the user; Type tells which page it is about.
    /// </summary>
    public class Notification
    {
        public int NotificationId { get; set; }
        public string Message { get; set; }
        public DateTime? DateCreated { get; set; }
        public NotificationStatus NotificationStatus { get; set; }
        public NotificationType Type { get; set; }
    }
}
