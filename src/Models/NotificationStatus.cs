namespace ZenteTo.Models
{
    /// <summary>
    /// Unseen until the list is opened, Seen once shown, Checked once the user opens it.
    /// </summary>
    public enum NotificationStatus
    {
        Unseen,
        Seen,
        Checked
    }
}
