// Stands in for the app's backend: the notification area. Notifications are made by the server's own
// events (a payment recorded, a request assigned, a transfer received) through State.Notify, each for
// the user it concerns; a user sees, marks and deletes only their own.
using ZenteTo.Models;

namespace Server
{
    public partial class State
    {
        public List<UserNotification> Notifications { get; set; } = new List<UserNotification>();

        // Adds an Unseen notification for the user; any area calls it when one of its events concerns a user.
        public Notification Notify(string userId, NotificationType type, string message) => Change(() =>
        {
            var notification = new Notification
            {
                NotificationId = Notifications.Select(n => n.Notification.NotificationId).DefaultIfEmpty(0).Max() + 1,
                Message = message,
                DateCreated = DateTime.Now,
                NotificationStatus = NotificationStatus.Unseen,
                Type = type,
            };
            Notifications.Add(new UserNotification { UserId = userId, Notification = notification });
            return notification;
        });
    }

    // A notification and the user it is for.
    public class UserNotification
    {
        public string UserId { get; set; }
        public Notification Notification { get; set; }
    }

    public static class NotificationApi
    {
        public static void Map(RouteGroupBuilder api, State state)
        {
            api.MapGet("GetUserNotifications", (HttpContext ctx) =>
            {
                var userId = Auth.UserId(ctx);
                if (userId == null)
                    return Results.StatusCode(401);
                return Http.Json(state.Read(() => Own(state, userId).Select(n => n.Notification)
                    .OrderByDescending(n => n.NotificationId).ToList()));
            });

            // Opening the list: every Unseen one becomes Seen.
            api.MapPost("ReadAllNotification", (HttpContext ctx) =>
            {
                var userId = Auth.UserId(ctx);
                if (userId == null)
                    return Results.StatusCode(401);
                return Http.Json(state.Change(() =>
                {
                    foreach (var n in Own(state, userId).Where(n => n.Notification.NotificationStatus == NotificationStatus.Unseen))
                        n.Notification.NotificationStatus = NotificationStatus.Seen;
                    return true;
                }));
            });

            api.MapPost("MarkReadNotification", async (HttpContext ctx) => { return await Act(ctx, state, n =>
                n.Notification.NotificationStatus = NotificationStatus.Checked); });

            api.MapPost("DeleteNotification", async (HttpContext ctx) => { return await Act(ctx, state, n =>
                state.Notifications.Remove(n)); });
        }

        static IEnumerable<UserNotification> Own(State state, string userId) =>
            state.Notifications.Where(n => n.UserId == userId);

        // Does the action on the caller's own notification named in the body; false when there is none.
        static async Task<IResult> Act(HttpContext ctx, State state, Action<UserNotification> action)
        {
            var userId = Auth.UserId(ctx);
            if (userId == null)
                return Results.StatusCode(401);
            int.TryParse((await Http.Args(ctx)).Arg("notificationId"), out var id);
            return Http.Json(state.Change(() =>
            {
                var notification = Own(state, userId).FirstOrDefault(n => n.Notification.NotificationId == id);
                if (notification == null)
                    return false;
                action(notification);
                return true;
            }));
        }
    }
}
