/*
 * Marks one notification read or deletes it on the server, then applies the same change to the
 * JSON list of notifications cached in secure storage under "notifications". The constructor shows
 * the message in both labels and keeps only the id, which both handlers use. Each handler shows
 * the busy overlay while it works, hides it, and then closes the popup whatever the result.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Notification
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationOptionsPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Sent to the API and matched against the NotificationId of cached entries.
        /// </summary>
        int notificationId;
        ZenteTo.Services.ApiServices _apiServices = new ZenteTo.Services.ApiServices();
        public NotificationOptionsPopup(NotificationInfo selectedNotification)
        {
            InitializeComponent();
            readNotificationMessage.Text = selectedNotification.Message;
            deleteNotificationMessage.Text = selectedNotification.Message;
            notificationId = selectedNotification.NotificationId;
        }

        private async void OnReadSelected(object sender, EventArgs e)
        {
            busyIndicator.IsRunning = true;
            busyIndicatorLayout.IsVisible = true;

            // The cache is changed only after the server reports success, so a failed call leaves
            // local state as it was.
            if (await _apiServices.MarkReadNotification(notificationId))
            {
                var notificationsJson = await SecureStorage.GetAsync("notifications");
                if (notificationsJson != null)
                {
                    var notifications = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Models.Notification>>(notificationsJson);
                    if (notifications != null)
                    {
                        var notification = notifications.FirstOrDefault(n => n.NotificationId == notificationId);
                        // If the id is not cached, the list is still serialized and written back,
                        // just unchanged.
                        if (notification != null)
                            notification.NotificationStatus = Models.NotificationStatus.Checked;
                        var json = Newtonsoft.Json.JsonConvert.SerializeObject(notifications);
                        await SecureStorage.SetAsync("notifications", json);
                    }
                }
            }

            busyIndicator.IsRunning = false;
            busyIndicatorLayout.IsVisible = false;
            await PopupNavigation.PopAsync(true);
        }

        private async void OnDeleteSelected(object sender, EventArgs e)
        {
            // The overlay is shown after this answer even when the user picks "No", and it is
            // hidden again straight away.
            var isConfirm = await DisplayAlert("Confirm Delete", "Are You sure you want to delete Notification?", "Yes", "No");
            bool isDeleted = false;

            busyIndicator.IsRunning = true;
            busyIndicatorLayout.IsVisible = true;
            if (isConfirm)
            {
                isDeleted = await _apiServices.DeleteNotification(notificationId);
                if (isDeleted)
                {
                    var notificationsJson = await SecureStorage.GetAsync("notifications");
                    if (notificationsJson != null)
                    {
                        var notifications = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Models.Notification>>(notificationsJson);
                        if (notifications != null)
                        {
                            var notification = notifications.FirstOrDefault(n => n.NotificationId == notificationId);
                            // With no match, FirstOrDefault gives null, and Remove(null) returns
                            // false, so the list is saved unchanged.
                            notifications.Remove(notification);
                            var json = Newtonsoft.Json.JsonConvert.SerializeObject(notifications);
                            await SecureStorage.SetAsync("notifications", json);
                        }
                    }
                }
            }

            busyIndicator.IsRunning = false;
            busyIndicatorLayout.IsVisible = false;

            // A declined or failed delete closes the popup without any message.
            if (isDeleted)
            {
                await DisplayAlert("Notification Deleted", "Selected Notification is deleted successfully", "Ok");
            }

            await PopupNavigation.PopAsync(true);
        }
    }
}
