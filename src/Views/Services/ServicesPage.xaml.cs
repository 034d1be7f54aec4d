/*
 * Loads call-center phone numbers, subscription plans, the user's subscriptions and the medical
 * services from ApiServices, and binds them to the page's lists. Each service is turned into a
 * ServiceInformation row whose logo becomes a URL under the app base URL and whose status fields
 * come from the user's active subscriptions. Those status fields all use the same rule to find a
 * current-month tracker. Tab handlers switch between the request and subscribe layouts, buttons
 * push the confirmation, plan and history pages, and tapping a number opens the phone dialer.
 * setData runs from the constructor and again every time the page appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZenteTo.Models;
using ZenteTo.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Services
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServicesPage : ContentPage
    {
        /// <summary>
        /// A single ApiServices instance serves every request this page makes.
        /// </summary>
        readonly ApiServices _apiServices = new ApiServices();
        /// <summary>
        /// Read from App.baseUrl when the page is built, and used as the prefix for server-side
        /// logo paths in setData.
        /// </summary>
        string baseURL = App.baseUrl;

        List<SubscriptionInformation> userServices;
        /// <summary>
        /// Filled by setData and read by every get* status helper below, so it has to be assigned
        /// before the service rows are built.
        /// </summary>
        List<UserSubscriptionInformation> userSubscriptionInformations;
        bool setServiceList;
        WelrenexProfile welrenexProfile;

        public ServicesPage()
        {
            InitializeComponent();
            // Neither async void call is awaited, so both fetches are still running when the
            // constructor returns.
            setData();
            SetActiveRequestCount();
        }
        public async void SetActiveRequestCount()
        {
            // The label is changed only for a non-null, non-"0" response. Otherwise it keeps
            // whatever text it already shows.
            var Response = await _apiServices.GetActiveRequestCount();
            if (Response != null && Response != "0")
            {
                ActiveRequestCount.Text = Response;
            }
        }
        protected override async void OnAppearing()
        {
            // Recolors the platform status bar through a DependencyService implementation, using
            // the PrimaryDarkColor resource.
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor((Color)Application.Current.Resources["PrimaryDarkColor"]);

            // Fetches and rebinds everything again each time the page is shown, so returning from
            // a pushed page refreshes the subscription state.
            setData();

            base.OnAppearing();
        }
        public async void setData()
        {
            List<WelrenexPhoneNumber> phoneNumbers = await _apiServices.GetWelrenexPhones();
            // The phone list is bound only when it has entries. A null or empty result leaves the
            // earlier items in place.
            if (phoneNumbers!=null && phoneNumbers.Count > 0)
            {
                BindableLayout.SetItemsSource(callListLayout, phoneNumbers);
            }
            List<SubscriptionPlanInformation> subscriptionPlans = await _apiServices.GetSubscriptionPlans();
            // Unlike the phone list, this is assigned even when the API returns null.
            subscriptionList.ItemsSource = subscriptionPlans;

            // Must be fetched before the loop below, because each get* helper scans this list for
            // every service.
            userSubscriptionInformations = await _apiServices.GetUserSubscribedServices();
            List<ServiceInformation> ServiceList = new List<ServiceInformation>();
            List<MedicalService> serviceList = await _apiServices.GetServicesList();
            if (serviceList != null)
            {
                foreach (var item in serviceList)
                {
                    // Services with no logo fall back to the bundled template image instead of a
                    // server URL.
                    if (item.Logo == null || item.Logo == "")
                    {
                        item.Logo = "medical_service_template.png";
                    }
                    else
                    {
                        string serviceImg = item.Logo;
                        if (serviceImg != null)
                        {
                            // Turns a backslash path into a URL. For example, "\Uploads\a.png"
                            // becomes "/Uploads/a.png", then the first character is dropped to
                            // give "Uploads/a.png", and finally baseURL is prepended.
                            serviceImg = serviceImg.Replace("\\", "/");
                            serviceImg = serviceImg.Remove(0, 1);
                            item.Logo = baseURL + serviceImg;

                        }
                    }
                    // Each status field is computed by its own helper, and each helper rescans all
                    // of the user's subscriptions for this service id.
                    ServiceList.Add(new ServiceInformation
                    {
                        MedicalServiceId = item.MedicalServiceId,
                        Logo = item.Logo,
                        Name = item.Name,
                        Description = item.Description,
                        ServiceFee = item.ServiceFee,
                        SubscribeEnabled = getButtonStatus(item.MedicalServiceId),
                        DayLeftEnabled = getDayLeftBtnStatus(item.MedicalServiceId),
                        SubscriptionDayLeft = getDaysLeft(item.MedicalServiceId),
                        TextDecoration = getTextDecoration(item.MedicalServiceId),
                        CurrentMonthInterval = getCurrentMonthInterval(item.MedicalServiceId),
                        TrackerStatus = getTrackerStatus(item.MedicalServiceId),
                        IsServiceSubscribed = getIsServiceSubscribed(item.MedicalServiceId)
                    });
                }
                // Only reached when the services call returned a list. On null, the previous rows
                // stay bound.
                requestList.ItemsSource = ServiceList;
                setServiceList = true;
            }
        }

        /// <summary>
        /// Returns true when an Active subscription covers this service and has a tracker that fits
        /// the current month with visits left. For example, a tracker that began 10 days ago, ends
        /// in 20 days and has 2 of 4 visits used gives true. If 4 of 4 are used, or the end date is
        /// today, it gives false, because the end date is exclusive.
        /// </summary>
        private bool getIsServiceSubscribed(int medicalServiceId)
        {
            if (userSubscriptionInformations != null)
            {
                foreach (var userSubscription in userSubscriptionInformations)
                {
                    if (userSubscription.userSubscription.Status == UserSubscriptionStatus.Active)
                    {
                        if (userSubscription.SubscriptionServices != null)
                        {
                            // Only the first subscription service entry matching the medical
                            // service id is used.
                            var ss = userSubscription.SubscriptionServices.FirstOrDefault(s => s.MedicalServiceId == medicalServiceId);
                            if (ss != null)
                            {
                                if (userSubscription.userSubscriptionTracker != null && userSubscription.userSubscriptionTracker.Count > 0)
                                {
                                    // Compares calendar dates only: the start is inclusive, the
                                    // end is exclusive, and Visited must be below
                                    // TotalVisitPerMonth.
                                    var tracker = userSubscription.userSubscriptionTracker.FirstOrDefault(t => t.UserSubscriptionId == userSubscription.userSubscription.UserSubscriptionId && t.SubscriptionServiceId == ss.SubscriptionServiceId && t.MonthStartDate.Date <= DateTime.Now.Date && t.MonthEndDate.Date > DateTime.Now.Date && t.Visited < t.TotalVisitPerMonth);
                                    if (tracker != null)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Same tracker match as getIsServiceSubscribed, with one extra condition: the
        /// subscription's EndDate must be today or later. For a tracker with 2 of 4 visits it
        /// returns "Requested 2/4", and null when nothing matches.
        /// </summary>
        private string getTrackerStatus(int medicalServiceId)
        {
            if (userSubscriptionInformations != null)
            {
                foreach (var userSubscription in userSubscriptionInformations)
                {
                    if (userSubscription.userSubscription.Status == UserSubscriptionStatus.Active)
                    {
                        if (userSubscription.userSubscriptionTracker != null && userSubscription.userSubscriptionTracker.Count > 0)
                        {
                            if (userSubscription.userSubscription != null && userSubscription.userSubscription.EndDate >= DateTime.Now.Date)
                            {
                                if (userSubscription.SubscriptionServices != null)
                                {
                                    var ss = userSubscription.SubscriptionServices.FirstOrDefault(s => s.MedicalServiceId == medicalServiceId);
                                    if (ss != null)
                                    {
                                        var tracker = userSubscription.userSubscriptionTracker.FirstOrDefault(t => t.UserSubscriptionId == userSubscription.userSubscription.UserSubscriptionId && t.SubscriptionServiceId == ss.SubscriptionServiceId && t.MonthStartDate.Date <= DateTime.Now.Date && t.MonthEndDate.Date > DateTime.Now.Date && t.Visited < t.TotalVisitPerMonth);
                                        if (tracker != null)
                                        {
                                            return "Requested " + tracker.Visited + "/" + tracker.TotalVisitPerMonth;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the matching tracker's window as a "MMM dd to MMM dd" string, formatted with the
        /// current culture. It returns null when no tracker fits. This helper applies no
        /// subscription EndDate check.
        /// </summary>
        private string getCurrentMonthInterval(int medicalServiceId)
        {
            if (userSubscriptionInformations != null)
            {
                foreach (var userSubscription in userSubscriptionInformations)
                {
                    if (userSubscription.userSubscription.Status == UserSubscriptionStatus.Active)
                    {
                        if (userSubscription.userSubscriptionTracker != null && userSubscription.userSubscriptionTracker.Count > 0)
                        {
                            if (userSubscription.SubscriptionServices != null)
                            {
                                var ss = userSubscription.SubscriptionServices.FirstOrDefault(s => s.MedicalServiceId == medicalServiceId);
                                if (ss != null)
                                {
                                    var tracker = userSubscription.userSubscriptionTracker.FirstOrDefault(t => t.UserSubscriptionId == userSubscription.userSubscription.UserSubscriptionId && t.SubscriptionServiceId == ss.SubscriptionServiceId && t.MonthStartDate.Date <= DateTime.Now.Date && t.MonthEndDate.Date > DateTime.Now.Date && t.Visited < t.TotalVisitPerMonth);
                                    if (tracker != null)
                                    {
                                        return tracker.MonthStartDate.ToString("MMM dd") + " to " + tracker.MonthEndDate.ToString("MMM dd");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Returns Strikethrough when the subscription still runs today, covers the service, and
        /// has a current-month tracker with visits left. Otherwise it returns None.
        /// </summary>
        private TextDecorations getTextDecoration(int medicalServiceId)
        {
            if (userSubscriptionInformations != null)
            {
                foreach (var userSubscription in userSubscriptionInformations)
                {
                    if (userSubscription.userSubscription.Status == UserSubscriptionStatus.Active)
                    {
                        if (userSubscription.userSubscription != null && userSubscription.userSubscription.EndDate.Date >= DateTime.Now.Date)
                        {
                            if (userSubscription.SubscriptionServices != null)
                            {
                                var ss = userSubscription.SubscriptionServices.FirstOrDefault(s => s.MedicalServiceId == medicalServiceId);
                                if (ss != null)
                                {
                                    if (userSubscription.userSubscriptionTracker != null && userSubscription.userSubscriptionTracker.Count > 0)
                                    {
                                        var tracker = userSubscription.userSubscriptionTracker.FirstOrDefault(t => t.UserSubscriptionId == userSubscription.userSubscription.UserSubscriptionId && t.SubscriptionServiceId == ss.SubscriptionServiceId && t.MonthStartDate.Date <= DateTime.Now.Date && t.MonthEndDate.Date > DateTime.Now.Date && t.Visited < t.TotalVisitPerMonth);
                                        if (tracker != null)
                                        {
                                            return TextDecorations.Strikethrough;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return TextDecorations.None;
        }

        /// <summary>
        /// Returns the same empty value for every id, and the id is ignored.
        /// </summary>
        public string getDaysLeft(int medicalServiceId)
        {
            return "";
        }
        /// <summary>
        /// Always true, so every service row gets an enabled subscribe flag.
        /// </summary>
        public bool getButtonStatus(int medicalServiceId)
        {
            return true;
        }
        /// <summary>
        /// Always false, whatever the id.
        /// </summary>
        public bool getDayLeftBtnStatus(int medicalServiceId)
        {
            return false;
        }
        /// <summary>
        /// Opens the Shell flyout menu.
        /// </summary>
        private void FlyOutOpener(object sender, EventArgs e)
        {
            Shell.Current.FlyoutIsPresented = true;
        }

        /// <summary>
        /// The button's CommandParameter is the bound ServiceInformation row. Only its basic fields
        /// are copied into a new MedicalService, whose Logo is already the full URL built in
        /// setData.
        /// </summary>
        private async void RequestService(object sender, EventArgs e)
        {
            ServiceInformation param = (sender as Button).CommandParameter as ServiceInformation;
            MedicalService currentService = new MedicalService
            {
                MedicalServiceId = param.MedicalServiceId,
                Logo = param.Logo,
                Name = param.Name,
                Description = param.Description,
                ServiceFee = param.ServiceFee
            };

            // The confirmation page receives the service, and the pushed navigation is awaited.
            RequestConfirmationPage requestConfirmation = new RequestConfirmationPage(currentService);
            await Navigation.PushAsync(requestConfirmation);
        }

        /// <summary>
        /// Opens the service history page on the navigation stack.
        /// </summary>
        private async void RequestHistory(object sender, EventArgs e)
        {
            Views.Service.ServiceHistoryPage serviceHistoryPage = new Service.ServiceHistoryPage();
            await Navigation.PushAsync(serviceHistoryPage);
        }

        /// <summary>
        /// Switches to the request tab: the request label is highlighted orange, and only the
        /// request layout is shown.
        /// </summary>
        private void RequestClicked(object sender, EventArgs e)
        {
            lblSubscribe.TextColor = Color.White;
            lblRequest.TextColor = Color.Orange;

            SubscribeLayout.IsVisible = false;
            RequestLayout.IsVisible = true;
        }

        /// <summary>
        /// Mirror of RequestClicked: it highlights the subscribe label and shows only the subscribe
        /// layout.
        /// </summary>
        private void SubscribeClicked(object sender, EventArgs e)
        {
            lblRequest.TextColor = Color.White;
            lblSubscribe.TextColor = Color.Orange;

            RequestLayout.IsVisible = false;
            SubscribeLayout.IsVisible = true;
        }

        private void SubscribeToServiceClicked(object sender, EventArgs e)
        {
            // The plan comes from the tapped button's CommandParameter. A failed cast gives null,
            // in which case nothing happens.
            SubscriptionPlanInformation currentPlan = (sender as Button).CommandParameter as SubscriptionPlanInformation;
            if (currentPlan != null)
            {
                SelectSubscriptionPlanPage selectSubscriptionPlan = new SelectSubscriptionPlanPage(currentPlan);
                // PushAsync is not awaited, so this handler returns before navigation completes.
                Navigation.PushAsync(selectSubscriptionPlan);
            }
         
        }
        /// <summary>
        /// Reveals the phone list bound in setData and sets the container's requested height to 50.
        /// </summary>
        private async void CallCallCenter(object sender, EventArgs e)
        {
            callListLayout.IsVisible = true;
            callsContainer.HeightRequest = 50;

        }

        /// <summary>
        /// Opens the device dialer with the number. If the dialer is unsupported or fails, an alert
        /// shows the number so the user can dial it by hand.
        /// </summary>
        public async Task Call(string number)
        {
            try
            {
                PhoneDialer.Open(number);
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Feature not supported on device
                await DisplayAlert("", $"Phone dialer not supported on your phone. Please call to {number}", "Ok");
            }
            catch (Exception ex)
            {
                // Other error has occurred.
                await DisplayAlert("", $"Unable to open the phone dialer. Please call to {number}", "Ok");
            }
        }
        /// <summary>
        /// The tapped Frame's BindingContext is one phone entry from the list bound to
        /// callListLayout. The returned Task is not awaited.
        /// </summary>
        void CallTapped(object sender, EventArgs e)
        {
            WelrenexPhoneNumber phoneNumber = (sender as Frame).BindingContext as WelrenexPhoneNumber;
            if(phoneNumber != null){
                Call(phoneNumber.PhoneNumber);
            }

           
        }

    }

}
