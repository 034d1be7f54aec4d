/*
 * Shows the details of the subscription plan passed to the constructor by making that plan the
 * page's binding context. Back returns to the previous page, and subscribing opens a plan
 * selection page for the same plan.
 */
using ZenteTo.Models;
using ZenteTo.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Services
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeCarePackageDetailsPage : ContentPage
    {
        /// <summary>
        /// The plan is kept here, as well as in BindingContext, so the subscribe handler can pass
        /// the same object to the next page.
        /// </summary>
        private SubscriptionPlanInformation _subscriptionPlanInformation;
        public HomeCarePackageDetailsPage(SubscriptionPlanInformation subscriptionPlanInformation)
        {
            InitializeComponent();

            _subscriptionPlanInformation = subscriptionPlanInformation;

            // Bind the package data to the UI
            BindingContext = subscriptionPlanInformation;
        }

        /// <summary>
        /// This runs each time the page appears, including on return from a page pushed over it, so
        /// the status bar colour is set again then.
        /// </summary>
        protected async override void OnAppearing()
        {
            // Platform-specific logic to set the status bar color
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor((Color)Application.Current.Resources["PrimaryDarkColor"]);
            base.OnAppearing();
        }

        private async void BackClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void BuyNowClicked(object sender, EventArgs e)
        {

        }

        private void SubscribeToServiceClicked(object sender, EventArgs e)
        {
            // If the page was built with a null plan, the subscribe button does nothing.
            if (_subscriptionPlanInformation != null)
            {
                var subscriptionPage = new SelectSubscriptionPlanPage(_subscriptionPlanInformation);
                // The push is not awaited, so the handler returns before the navigation finishes.
                Navigation.PushAsync(subscriptionPage);
            }
        }
    }
}
