/*
 * Loads the user's subscriptions and medical packages through one ApiServices instance, turns each
 * record into display text, status and payment flags, and binds the two lists into named bindable
 * layouts from the XAML. setData does this work and runs from the constructor and again from every
 * OnAppearing, so the page reloads each time it comes back into view. The remaining handlers
 * switch between the subscription and package tabs, or read the tapped item's BindingContext and
 * push a payment or details page for it.
 */
using ZenteTo.Models;
using ZenteTo.Services;
using ZenteTo.Views.Payment;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Services
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserSubscriptionsPage : ContentPage
    {
       
        public ICommand BackCommand { get; private set; }
        /// <summary>
        /// Shared by both fetches in setData for the lifetime of the page.
        /// </summary>
        ApiServices _apiServices = new ApiServices();
        public UserSubscriptionsPage()
        {
            InitializeComponent();
            // setData is async void, so the constructor does not wait for it; the lists fill in
            // once the awaited API calls complete.
            setData();
            // The page is its own binding source, so the XAML can bind directly to BackCommand.
            this.BindingContext = this;

            // The triple-slash route is an absolute Shell route, so going back resets navigation
            // to HomeMenu instead of popping one page.
            BackCommand = new Command(async x =>
            { 
                await Shell.Current.GoToAsync("///HomeMenu");
            });
        }
        protected override async void OnAppearing()
        {
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor((Color)App.Current.Resources["PrimaryDarkColor"]);
            Shell.Current.FlyoutIsPresented = false;
            // Reloading here refreshes payment states after the user returns from a pushed payment
            // page; on first display the constructor's call also runs, so data is fetched twice.
            setData();
            base.OnAppearing();
        }

        /// <summary>
        /// Callers cannot await this method; each of its two sections independently updates its
        /// empty-state label and its layout.
        /// </summary>
        public async void setData()
        {
            List<UserSubscriptionInformation> _subscriptions = new List<UserSubscriptionInformation>();

            _subscriptions = await _apiServices.GetUserSubscriptionServices();

            // A null or empty result only shows the empty label; the layout's items source is not
            // touched in that case.
            if(_subscriptions != null && _subscriptions.Count > 0)
            {
                lblNoSubscription.IsVisible = false;

                foreach (var subscription in _subscriptions)
                {
                    string servicesText = "";

                    // Each subscription service is matched to its medical service by
                    // MedicalServiceId, and unmatched entries are skipped; for a service with
                    // MonthlyVisit 2 the line reads "# Name: 2x a month", while additional
                    // services list only the name.
                    foreach (var subservice in subscription.SubscriptionServices)
                    {
                        var medService = subscription.MedicalServices.FirstOrDefault(m => m.MedicalServiceId == subservice.MedicalServiceId);

                        if(medService != null)
                        {
                            if (medService.IsAdditionalService)
                            {
                                servicesText += "# " + medService.Name + "\n";
                            }
                            else
                            {
                                servicesText += "# " + medService.Name + ": " + subservice.MonthlyVisit + "x a month \n";
                            }
                        }   
                    }

                    // The discount line has no trailing newline, so it is always the last line; a
                    // rate of 10 appends "# 10% discount on other services", and a rate of 0 or
                    // less adds nothing.
                    if(subscription.subscriptionPlan.OtherServiceDiscountRate > 0)
                    {
                        var discount = subscription.subscriptionPlan.OtherServiceDiscountRate / 1.0000000000000000000000000000m;
                        servicesText += "# " + discount.ToString() + "% discount on other services";
                    }

                    // Below, left_days uses TimeSpan.Days, which counts whole days and drops the
                    // remainder, so 36 hours left gives 1 and an end date already past gives a
                    // negative number.
                    subscription.subscription_services = servicesText;

                    //left days
                    subscription.left_days = (subscription.userSubscription.EndDate - DateTime.Now).Days;

                    // Any status other than Active or In_Active leaves Status as the model already
                    // had it.
                    if(subscription.userSubscription.Status == UserSubscriptionStatus.Active)
                    {
                        subscription.Status = "Active";
                    }
                    else if (subscription.userSubscription.Status == UserSubscriptionStatus.In_Active)
                    {
                        subscription.Status = "In-Active";
                    }

                    subscription.StatusColor = GetStatusColor(subscription.userSubscription.Status);

                    subscription.PaymentStatusText = GetPaymentStatusText(subscription.userSubscriptionPayment);

                    subscription.IsPaymentCompleted = GetPaymentStatus(subscription.userSubscriptionPayment);


                    //Subscription Tracker Data
                    string tracker_data = "";
                    if(subscription.userSubscriptionTracker != null)
                    {
                        if(subscription.userSubscriptionTracker.Count > 0)
                        {
                            foreach (var sub_tracker in subscription.userSubscriptionTracker)
                            {
                                // Reassigned on every tracker row, so the interval shown is that
                                // of the last row in the list.
                                subscription.CurrentMonthInterval = sub_tracker.MonthStartDate.ToString("MMM dd") + " to " + sub_tracker.MonthEndDate.ToString("MMM dd");

                                // Each tracker row resolves to a name through two lookups,
                                // SubscriptionServiceId and then MedicalServiceId; rows where
                                // either lookup fails add no line. A row with 1 visit out of 4
                                // reads "# Name: 1/4".
                                var subscription_service = subscription.SubscriptionServices.FirstOrDefault(s => s.SubscriptionServiceId == sub_tracker.SubscriptionServiceId);
                                if(subscription_service != null)
                                {
                                    var med_service = subscription.MedicalServices.FirstOrDefault(m => m.MedicalServiceId == subscription_service.MedicalServiceId);
                                    if(med_service != null)
                                    {
                                        tracker_data += $"# {med_service.Name}: {sub_tracker.Visited}/{sub_tracker.TotalVisitPerMonth}\n";
                                    }
                                }
                            }

                            // Only set when there is at least one tracker row; otherwise
                            // TrackerIsVisible keeps the model's own value.
                            subscription.TrackerIsVisible = true;
                            subscription.Tracker_Data = tracker_data;
                        }    
                    }
                }

                BindableLayout.SetItemsSource(UserSubscriptionsLayout, _subscriptions);
            }
            else
            {
                lblNoSubscription.IsVisible = true;
            }

            // Packages are fetched after the subscription section finishes, whatever that
            // section's result.
            var packages = await _apiServices.GetUserPackages();

            lblNoPackages.IsVisible = packages == null || packages.Count == 0;

            if (packages != null)
            {
                foreach (var package in packages)
                {
                    // Only an Approved payment counts as active; every other transaction status
                    // shows as In-Active in red with payment not completed.
                    if (package.UserMedicalPackagePayment.TransactionStatus == TransactionStatus.Approved)
                    {
                        package.Status = "Active";
                        package.StatusColor = "Green";
                        package.IsPaymentCompleted = true;
                    }
                    else
                    {
                        package.Status = "In-Active";
                        package.StatusColor = "Red";
                        package.IsPaymentCompleted = false;
                    }
                }

                BindableLayout.SetItemsSource(UserMedicalPackagesLayout, packages);
            }
        }


        /// <summary>
        /// Returns true only for an Approved payment; a missing payment, the unset value 0,
        /// Waiting_For_Approval and any other status all give false.
        /// </summary>
        private bool GetPaymentStatus(UserSubscriptionPayment usp)
        {
            try
            {
                if(usp == null)
                {
                    return false;
                }
                // 0 is the default value of the enum, meaning no transaction status has been
                // recorded yet.
                if (usp.TransactionStatus == 0)
                {
                    return false;
                }
                if (usp.TransactionStatus == TransactionStatus.Waiting_For_Approval)
                {
                    return false;
                }
                if (usp.TransactionStatus == TransactionStatus.Approved)
                {
                    return true;
                }
            }
            catch
            {
                
            }

            return false;
        }

        /// <summary>
        /// Chooses the subscription's payment button text: no payment gives "Pay Now", an unset
        /// status gives "Confirm Payment" for ETB and "Pay Now" otherwise, Waiting_For_Approval
        /// gives "Confirm Payment", Disapproved gives "Subscription Declined", and Approved falls
        /// through to an empty string.
        /// </summary>
        private string GetPaymentStatusText(UserSubscriptionPayment usp)
        {
            try
            {
                if (usp == null)
                {
                    return "Pay Now";
                }
                if (usp.TransactionStatus == 0 && usp.Currency == "ETB")
                {
                    return "Confirm Payment";
                }
                if (usp.TransactionStatus == 0 && usp.Currency != "ETB")
                {
                    return "Pay Now";
                }
                if (usp.TransactionStatus == TransactionStatus.Waiting_For_Approval)
                {
                    return "Confirm Payment";
                }
                if (usp.TransactionStatus == TransactionStatus.Disapproved)
                {
                    return "Subscription Declined";
                }
            }
            catch
            {

            }

            return "";
        }

        /// <summary>
        /// Only Active is green; In_Active and any other status are shown in dark red.
        /// </summary>
        private string GetStatusColor(UserSubscriptionStatus status)
        {
            if(status == UserSubscriptionStatus.Active)
            {
                return "DarkGreen";
            }

            return "DarkRed";
        }

        private void FlyOutOpener(object sender, EventArgs e)
        {
            Shell.Current.FlyoutIsPresented = true;
        }

        private async void GoToPaymentPage(object sender, EventArgs e)
        {
            // The cast throws if the sender is not a Button or if its BindingContext is not a
            // UserSubscriptionInformation.
            UserSubscriptionInformation data = (UserSubscriptionInformation)((sender as Button).BindingContext);

            // Only unset (0) or Waiting_For_Approval payments open a payment screen; Disapproved
            // or Approved taps, or a subscription without a payment record, do nothing.
            if (data.userSubscriptionPayment != null && (data.userSubscriptionPayment.TransactionStatus == 0 || data.userSubscriptionPayment.TransactionStatus == TransactionStatus.Waiting_For_Approval))
            {
                // ETB payments go to bank selection and all other currencies to the Stripe page;
                // the subscription payment is passed first and the package slot is null, the
                // reverse of ConfirmPaymentClicked.
                if(data.userSubscriptionPayment.Currency == "ETB")
                {
                    SelectBankPage page = new SelectBankPage(data.userSubscriptionPayment, null);
                    await Navigation.PushAsync(page);
                }
                else
                {
                    StripePaymentPage page = new StripePaymentPage(data.userSubscriptionPayment, null);
                    await Navigation.PushAsync(page);
                }
            }
        }

        /// <summary>
        /// The two tab handlers show one layout and hide the other, so exactly one list is visible
        /// after either tap.
        /// </summary>
        private void ShowSubscriptions(object sender, EventArgs e)
        {
            packagesLayout.IsVisible = false;
            subscriptionsLayout.IsVisible = true;
        }

        private void ShowPackages(object sender, EventArgs e)
        {
            subscriptionsLayout.IsVisible = false;
            packagesLayout.IsVisible = true;
        }

        /// <summary>
        /// Package payments route by currency: ETB with a Telebirr URL opens that URL, ETB without
        /// one opens bank selection, and any other currency opens Stripe with the package payment
        /// in the second slot.
        /// </summary>
        private async void ConfirmPaymentClicked(object sender, EventArgs e)
        {
            var data = (sender as Button).BindingContext as SingleUserPackageInformation;
            if (data != null)
            {
                if (data.UserMedicalPackagePayment.Currency == "ETB")
                {
                    if(data.UserMedicalPackagePayment.TelebirrPaymentUrl != null)
                    {
                        TelebirrPaymentPage page = new TelebirrPaymentPage(data.UserMedicalPackagePayment.TelebirrPaymentUrl);
                        await Navigation.PushAsync(page);
                    }
                    else
                    {
                        SelectBankPage page = new SelectBankPage(null, data.UserMedicalPackagePayment);
                        await Navigation.PushAsync(page);
                    }
                }
                else
                {
                    StripePaymentPage page = new StripePaymentPage(null, data.UserMedicalPackagePayment);
                    await Navigation.PushAsync(page);
                }
            }
        }

        private async void TitleClicked(object sender, EventArgs e)
        {
            // Only a label whose BindingContext is a package opens the details page; any other
            // context is ignored.
            var data = (sender as Label).BindingContext as SingleUserPackageInformation;
            if (data != null)
            {
                PackageDetailsPage page = new PackageDetailsPage(data.MedicalPackage);
                await Navigation.PushAsync(page);
            }
        }
    }
}
