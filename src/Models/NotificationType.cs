/*
 * Names three notification kinds, service, user subscription and wallet, numbered 0 to 2.
 */
namespace ZenteTo.Models
{
    public enum NotificationType
    {
        Service_Notification,
        UserSubscription_Notification,
        Wallet_Notification
    }
}
