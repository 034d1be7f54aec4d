/*
 * Shows the user's notifications on a tab page. It reads them from a JSON list cached in
 * SecureStorage under "notifications" and turns each one into a display item whose colour, font
 * weight and icon depend on its status and type. When the page appears, it shows the cache, or
 * fetches from the server and caches the result if the cache can't be used. It then asks the
 * server to mark everything read. The notifs field is the shared list that taps look items up in
 * and write back to storage.
 */
using ZenteTo.Services;
using ZenteTo.Views.Templates;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using ZenteTo.Models;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Plugin.Badge.Abstractions;
using Rg.Plugins.Popup.Services;


namespace ZenteTo.Views.Notification
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NotificationPage : ContentPage
	{
		ApiServices _apiServices = new ApiServices();
		/// <summary>
		/// Replaced by each successful setData. NotificationTapped changes entries in place and
		/// serializes the whole list back, so it must match what is displayed.
		/// </summary>
		List<ZenteTo.Models.Notification> notifs = new List<ZenteTo.Models.Notification>();

        public NotificationPage()
		{
			InitializeComponent();
            // Not awaited, so the constructor returns before the list is filled. OnAppearing loads
            // it again anyway.
            setData();
        }

        protected override async void OnAppearing()
        {
            DependencyService.Get<IStatusBarStyleManager>()
                                 .SetStatusBarColor((Color)Application.Current.Resources["PrimaryDarkColor"]);
            // The server is only contacted in RetrieveFromDb when the cache gives false: no stored
            // key, JSON that parses to null, or an exception.
            if( await setData() == true)
            {
                ReadAllNotification();
            }
            else if (await RetrieveFromDb() == true)
            {
                ReadAllNotification();
            }
            base.OnAppearing();
        }

        public async Task<bool> ReadAllNotification()
        {
            // The badge and the stored unseen count are cleared only when the server reports
            // success. Otherwise they are left as they were.
            if (await _apiServices.ReadAllNotification() == true)
            {
                TabBadge.SetBadgeText(this, "");
                await SecureStorage.SetAsync("unseenCount", "");
                return true;
            }
            return false;
        }

        public async Task<bool> setData()
        {
            
            try
            {
                // Any storage or JSON exception falls through to the catch and becomes false, the
                // same result as a missing key.
                var response = await SecureStorage.GetAsync("notifications");
                if (response != null)
                {
                    // Assigns the field, not a local, so later taps search this freshly parsed
                    // list. The JSON text "null" deserializes to null and yields false.
                    notifs = JsonConvert.DeserializeObject<List<ZenteTo.Models.Notification>>(response);
                    if (notifs != null)
                    {
                        var notificationsInfo = new List<NotificationInfo>();
                        foreach (var n in notifs)
                            notificationsInfo.Add(new NotificationInfo
                            {
                                NotificationId = n.NotificationId,
                                Message = n.Message,
                                DateCreated = n.DateCreated,
                                NotificationStatusColor = GetColor(n.NotificationStatus),
                                Font = GetFont(n.NotificationStatus),
                                Icon = GetIcon(n.Type)
                            });
                        listNotifications.ItemsSource = notificationsInfo;
                        return true;
                    }
                    return false;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        public async Task<bool> RetrieveFromDb()
        {

            await PopupNavigation.Instance.PushAsync(new WaitingPopup("Please Wait ..."), false);
            // This local shadows the field. The field only changes when setData re-reads what is
            // saved below.
            var notifs = await _apiServices.GetUserNotifications();
            try
            {
                // Pops every open popup, not just the waiting one. A failure here is swallowed so
                // the result is still saved.
                await PopupNavigation.PopAllAsync();
            }
            catch { }
            if (notifs != null)
            {
                string json = JsonConvert.SerializeObject(notifs);
                await SecureStorage.SetAsync("notifications", json);

                // Not awaited, so true can be returned before the list has been refreshed.
                setData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Every status other than Checked gets the highlight colour, while GetFont bolds only
        /// Unseen, so Seen items are coloured but not bold.
        /// </summary>
        public string GetColor(NotificationStatus notificationStatus)
        {
            // Every status other than Checked gets the highlight colour, while GetFont bolds only
            // Unseen, so Seen items are coloured but not bold.
            if (notificationStatus != NotificationStatus.Checked)
                return "#eab45b";
            return "White";
        }

        /// <summary>
        /// A null type, or any type not matched below, gets the generic notification icon.
        /// </summary>
        public string GetIcon(NotificationType? notificationType)
        {
            if (notificationType == NotificationType.Wallet_Notification)
                return "wallet.png";
            if(notificationType == NotificationType.UserSubscription_Notification)
                return "medical_icon.png";
            if (notificationType == NotificationType.Service_Notification)
                return "cart.png";
            return "notification.png";
        }

        public string GetFont(NotificationStatus notificationStatus)
        {
            if (notificationStatus == NotificationStatus.Unseen)
                return "Bold";
            return "None";
        }

        async void NotificationOptions(object sender, EventArgs e)
        {
            var notificationInfo = (sender as ImageButton).CommandParameter as NotificationInfo;
            var popup = new NotificationOptionsPopup(notificationInfo);
            await PopupNavigation.Instance.PushAsync(popup);
            // The handler is attached after the push completes. It reloads the list from storage
            // when the popup closes.
            popup.Disappearing += (sender2, e2) =>
            {
                setData();
            };

        }

        void FlyOutOpener(object sender, EventArgs e)
        {
            Shell.Current.FlyoutIsPresented = true;
        }

		async void NotificationTapped(object sender, EventArgs e)
		{
            var stack = sender as StackLayout;
            var notificationSelected = (NotificationInfo)stack.BindingContext;
            // Matches by id. If no entry is found, the tap does nothing.
            var notification = notifs.FirstOrDefault(n => (n.NotificationId == notificationSelected.NotificationId));
            if (notification != null)
            {
                // Only Unseen or Seen items are sent to the server. Checked items go straight to
                // the tab switch below.
                if (notification.NotificationStatus == NotificationStatus.Unseen || notification.NotificationStatus == NotificationStatus.Seen)
                {
                    await PopupNavigation.Instance.PushAsync(new WaitingPopup("Please Wait ..."), false);
                    if (await _apiServices.MarkReadNotification(notification.NotificationId) == true)
                    {
                        // The status changes and the cache is saved only on server success. On
                        // failure the item keeps its old status.
                        notification.NotificationStatus = NotificationStatus.Checked;
                        string json = JsonConvert.SerializeObject(notifs);
                        await SecureStorage.SetAsync("notifications", json);
                        setData();
                    }
                    try
                    {
                        await PopupNavigation.PopAllAsync();
                    }
                    catch { }
                }
                // The switch to the child titled "Services" runs for service notifications whether
                // or not marking succeeded.
                var parentPage = this.Parent as TabbedPage;
                if (notification.Type == NotificationType.Service_Notification)
                    parentPage.CurrentPage = parentPage.Children.FirstOrDefault(c => c.Title == "Services");
            }
        }
    }
}
