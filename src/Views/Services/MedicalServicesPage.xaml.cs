/*
 * Shows the list of medical services, the call-center phone numbers and the count of active
 * requests, and lets the user request a service, open the request history or dial a number.
 * setData fetches the phones, the user's subscriptions and the service list from ApiServices, then
 * builds one ServiceInformation per service. Its subscription fields come from helper methods that
 * scan the cached subscriptions for the same kind of tracker: one under an active subscription
 * that covers the service, whose month window contains today and which still has visits left. Data
 * is loaded when the page is built and again each time it appears, through async void calls that
 * nothing awaits.
 */
using System;
using System.Threading.Tasks;
using ZenteTo.Helper;
using ZenteTo.Models;
using ZenteTo.Services;
using ZenteTo.Views.Service;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using System.Collections.Generic;
using Application = Xamarin.Forms.Application;
using Xamarin.CommunityToolkit.Extensions;
using ZenteTo.Helpers;
using Rg.Plugins.Popup.Extensions;

namespace ZenteTo.Views.Services
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MedicalServicesPage : ContentPage
    {
        /// <summary>
        /// Single client for every request this page makes: phones, subscriptions, services and the
        /// active request count.
        /// </summary>
        private ApiServices _apiServices;
        private List<SubscriptionInformation> userServices;
        /// <summary>
        /// Cached result of GetUserSubscribedServices; setData sets it before building the service
        /// items, and every subscription helper reads it.
        /// </summary>
        private List<UserSubscriptionInformation> userSubscriptionInformations;
        /// <summary>
        /// Prefix joined to the relative logo paths returned with each service.
        /// </summary>
        private string baseURL;
        private bool setServiceList;
        private WelrenexProfile welrenexProfile;

        /// <summary>
        /// setData and SetActiveRequestCount are async void and not awaited, so the constructor
        /// returns before any data arrives and the lists fill in later.
        /// </summary>
        public MedicalServicesPage()
        {
            InitializeComponent();
            _apiServices = new ApiServices();
            baseURL = App.baseUrl;
            setData();
            SetActiveRequestCount();
        }

        /// <summary>
        /// Updates the badge only for a non-null count other than "0"; in those cases the label
        /// keeps whatever text it had before.
        /// </summary>
        public async void SetActiveRequestCount()
        {
            var ActiveRequest = await _apiServices.GetActiveRequestCount();
            if(ActiveRequest!= null)
            {
                if(ActiveRequest != "0")
                {
                    ActiveRequestCount.Text = ActiveRequest;
                }
            }
        }

        /// <summary>
        /// Runs on every appearance, so returning from a pushed page fetches phones, services and
        /// the count again.
        /// </summary>
        protected async override void OnAppearing()
        {
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor((Color)Application.Current.Resources["PrimaryDarkColor"]);
            setData();            
            SetActiveRequestCount();
            base.OnAppearing();  
        }

        /// <summary>
        /// Calls run in sequence: phones, then subscriptions, then services. The subscriptions must
        /// be stored before the loop because each helper called while building the items reads the
        /// field.
        /// </summary>
        public async void setData()
        {
            var phones = await _apiServices.GetWelrenexPhones();
            if (phones != null)
            {
                // An empty or null phone list leaves any earlier ItemsSource in place.
                if (phones.Count > 0)
                {
                    BindableLayout.SetItemsSource(callListLayout, phones);
                }
            }

            userSubscriptionInformations = await _apiServices.GetUserSubscribedServices();

            List<ServiceInformation> ServiceList = new List<ServiceInformation>();
            var services = await _apiServices.GetServicesList();
            // When the service list is null, requestList keeps its previous items and
            // setServiceList is not set.
            if (services != null)
            {
                
                foreach (MedicalService s in services)
                {
                    // A missing or empty logo is replaced with the bundled template image name,
                    // and that name is not prefixed with baseURL.
                    if (s.Logo == null || s.Logo == "")
                    {
                        s.Logo = "medical_service_template.png";
                    }
                    else
                    {
                        string logo = s.Logo;
                        if (logo != null)
                        {
                            logo = logo.Replace(@"\", "/");
                            logo = logo.Remove(0, 1);
                            s.Logo = baseURL + logo;
                        }

                    }
                    // Each item combines the catalogue fields with per-service values from the
                    // helpers, and each helper scans the whole subscription list again for this
                    // service id.
                    ServiceList.Add(new ServiceInformation
                    {
                        MedicalServiceId = s.MedicalServiceId,
                        Logo = s.Logo,
                        Name = s.Name,
                        Description = s.Description,
                        ServiceFee = s.ServiceFee,
                        SubscribeEnabled = getButtonStatus(s.MedicalServiceId),
                        DayLeftEnabled = getDayLeftBtnStatus(s.MedicalServiceId),
                        SubscriptionDayLeft = getDaysLeft(s.MedicalServiceId),
                        TextDecoration = getTextDecoration(s.MedicalServiceId),
                        CurrentMonthInterval = getCurrentMonthInterval(s.MedicalServiceId),
                        TrackerStatus = getTrackerStatus(s.MedicalServiceId),
                        IsServiceSubscribed  = getIsServiceSubscribed(s.MedicalServiceId)
                    });
                }

                requestList.ItemsSource = ServiceList;
                setServiceList = true;
            }
        }

        /// <summary>
        /// Returns true as soon as any active subscription includes the service and has a current
        /// tracker with visits left. Unlike getTextDecoration, it does not check the subscription
        /// EndDate.
        /// </summary>
        private bool getIsServiceSubscribed(int medicalServiceId)
        {
            if (userSubscriptionInformations!=null)
            {               

                foreach (var userSubscription in userSubscriptionInformations)
                {
                    if (userSubscription.userSubscription.Status == UserSubscriptionStatus.Active)
                    {
                        if (userSubscription.SubscriptionServices != null)
                        {
                            var ss = userSubscription.SubscriptionServices.FirstOrDefault(s => s.MedicalServiceId == medicalServiceId);
                            if(ss!=null)
                            {
                                if (userSubscription.userSubscriptionTracker!=null && userSubscription.userSubscriptionTracker.Count > 0)
                                {
                                    // Matches a tracker of this subscription and this subscription
                                    // service when today's date is on or after MonthStartDate and
                                    // strictly before MonthEndDate, and Visited is below
                                    // TotalVisitPerMonth. With Visited 3 of 3, nothing matches and
                                    // the method goes on to the next subscription.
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
        /// Builds the "Requested x/y" text for the first matching tracker, or returns null when no
        /// active, unexpired subscription has one.
        /// </summary>
        private string getTrackerStatus(int medicalServiceId)
        {
            if (userSubscriptionInformations!=null)
            {                
                foreach (var userSubscription in userSubscriptionInformations)
                {
                    if (userSubscription.userSubscription.Status == UserSubscriptionStatus.Active)
                    {
                        if (userSubscription.userSubscriptionTracker != null && userSubscription.userSubscriptionTracker.Count > 0)
                        {
                            if (userSubscription.userSubscription != null)
                            {
                                // EndDate is compared with the start of today, so a subscription
                                // ending at any time today still counts.
                                if (userSubscription.userSubscription.EndDate >= DateTime.Now.Date)
                                {
                                    if (userSubscription.SubscriptionServices != null)
                                    {
                                        var ss = userSubscription.SubscriptionServices.FirstOrDefault(s => s.MedicalServiceId == medicalServiceId);
                                        if(ss!=null)
                                        {
                                            var tracker = userSubscription.userSubscriptionTracker.FirstOrDefault(t => t.UserSubscriptionId == userSubscription.userSubscription.UserSubscriptionId && t.SubscriptionServiceId == ss.SubscriptionServiceId && t.MonthStartDate.Date <= DateTime.Now.Date && t.MonthEndDate.Date > DateTime.Now.Date && t.Visited < t.TotalVisitPerMonth);
                                            if (tracker!=null)
                                            {
                                                // With Visited 2 and TotalVisitPerMonth 4, this
                                                // yields "Requested 2/4".
                                                return "Requested "+ tracker.Visited.ToString() + "/" + tracker.TotalVisitPerMonth.ToString();
                                            }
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
        /// Returns the current tracker's window as text, or null when none matches. Like
        /// getIsServiceSubscribed, it does not look at the subscription EndDate.
        /// </summary>
        private string getCurrentMonthInterval(int medicalServiceId)
        {
            if (userSubscriptionInformations!=null)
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
                                if(ss!=null)
                                {
                                    var tracker = userSubscription.userSubscriptionTracker.FirstOrDefault(t => t.UserSubscriptionId == userSubscription.userSubscription.UserSubscriptionId && t.SubscriptionServiceId == ss.SubscriptionServiceId && t.MonthStartDate.Date <= DateTime.Now.Date && t.MonthEndDate.Date > DateTime.Now.Date && t.Visited < t.TotalVisitPerMonth);
                                    if (tracker != null)
                                    {
                                        // Each end of the window is written as an abbreviated
                                        // month name and a two-digit day, joined by " to ".
                                        return tracker.MonthStartDate.ToString("MMM dd") +" to "+ tracker.MonthEndDate.ToString("MMM dd");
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
        /// Gives Strikethrough for a service that has a matching tracker under an active
        /// subscription whose EndDate date is today or later, and None otherwise.
        /// </summary>
        private TextDecorations getTextDecoration(int medicalServiceId)
        {
            if (userSubscriptionInformations != null)
            {
                foreach (var userSubscription in userSubscriptionInformations)
                {
                    if (userSubscription.userSubscription.Status == UserSubscriptionStatus.Active)
                    {
                        if (userSubscription.userSubscription.EndDate.Date >= DateTime.Now.Date)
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
        /// Every service gets an empty days-left text, an enabled subscribe flag and a disabled
        /// days-left flag, whatever the id.
        /// </summary>
        public string getDaysLeft(int medicalServiceId)
        {
            return "";
        }

        public bool getButtonStatus(int medicalServiceId)
        {
            return true;
        }
        public bool getDayLeftBtnStatus(int medicalServiceId)
        { 
            return false;
        }

        private async void BackClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// The tapped button's CommandParameter is the bound ServiceInformation. Only its five
        /// catalogue fields are copied into a new MedicalService for the confirmation page, and the
        /// subscription-derived values are left behind.
        /// </summary>
        private async void RequestService(object sender, EventArgs e)
        {
            var item = (sender as Button).CommandParameter as ServiceInformation;
           
            RequestConfirmationPage page = new RequestConfirmationPage(new MedicalService()
            {
                MedicalServiceId = item.MedicalServiceId,
                Logo = item.Logo,
                Name = item.Name,
                Description = item.Description,
                ServiceFee = item.ServiceFee
            });
            await Navigation.PushAsync(page);
        }

        private async void RequestHistory(object sender, EventArgs e)
        {
            ServiceHistoryPage page = new ServiceHistoryPage();
            await Navigation.PushAsync(page);
        }

        /// <summary>
        /// Reveals the phone list bound in setData and sets the height of its container to 50.
        /// </summary>
        private async void CallCallCenter(object sender, EventArgs e)
        {            
            callListLayout.IsVisible = true;
            callsContainer.HeightRequest = 50;
        }

        /// <summary>
        /// PhoneDialer.Open itself is synchronous, so the returned task only waits on the fallback
        /// alerts.
        /// </summary>
        public async Task Call(string number)
        {
            try
            {
                // When the device can't dial, or opening the dialer fails, the user is shown the
                // number to call by hand.
                PhoneDialer.Open(number);
            }
            catch (FeatureNotSupportedException ex)
            {
                await DisplayAlert("", "Phone dialer not supported on your phone. Please call to " + number, "Ok");
            }
            catch (Exception ex)
            {
                await DisplayAlert("", "Unable to open the phone dialer. Please call to " + number, "Ok");
            }
        }

        private void CallTapped(object sender, EventArgs e)
        {
            // The tapped Frame's BindingContext is the WelrenexPhoneNumber item from the bound
            // phone list.
            var item = (sender as Frame).BindingContext as WelrenexPhoneNumber;
            if (item != null)
            {
                // The task is not awaited, so a fallback alert shows after this handler has
                // already returned.
                Call(item.PhoneNumber);
            }
        }
    }
}
