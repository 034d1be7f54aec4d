/*
 * Lets the user pick one of four subscription options (ETB or USD, monthly or yearly) for the plan
 * passed in, highlights the chosen frame, and passes the choice on to the members page. Each
 * selection handler first resets all four frame borders through GrayFrames, then marks its own
 * frame dark green and records the currency, fee and yearly flag in public fields.
 * OnContinueClicked reads those fields, so they hold whatever was tapped last; if nothing was
 * tapped, they are still null, 0 and false.
 */
using ZenteTo.Models;
using ZenteTo.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Services
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectSubscriptionPlanPage : ContentPage
    {
        SubscriptionPlanInformation subscriptionPlanInformation;
        public string SELECTED_CURRENCY;
        public decimal FEE_AMOUNT;
        public bool IS_YEARLY;

        public SelectSubscriptionPlanPage(SubscriptionPlanInformation _subscriptionPlanInformation)
        {
            // Kept in a field so the selection handlers can read their fees from it after
            // construction.
            subscriptionPlanInformation = _subscriptionPlanInformation;
            InitializeComponent();
            BindingContext = _subscriptionPlanInformation;
        }

        protected async override void OnAppearing()
        {
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor(Color.White);
            base.OnAppearing();
        }

        private async void BackButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        public void GrayFrames()
        {
            Color PRIMARY_COLOR_LIGHT;
            try
            {
                // Indexing a missing resource key throws, and a value that isn't a Color fails the
                // cast; either way the catch falls back to light gray.
                PRIMARY_COLOR_LIGHT = (Color)Application.Current.Resources["PrimaryLightColor"];
            }
            catch
            {
                PRIMARY_COLOR_LIGHT = Color.LightGray;
            }

            ETBMonthlyFrame.BorderColor = PRIMARY_COLOR_LIGHT;
            ETBYearlyFrame.BorderColor = PRIMARY_COLOR_LIGHT;
            USDMonthlyFrame.BorderColor = PRIMARY_COLOR_LIGHT;
            USDYearlyFrame.BorderColor = PRIMARY_COLOR_LIGHT;
        }

        private void ETBMonthlySelected(object sender, EventArgs e)
        {
            // Resetting first keeps a single frame highlighted: tapping ETB monthly after USD
            // yearly turns the USD yearly frame back to the light color.
            GrayFrames();
            ETBMonthlyFrame.BorderColor = Color.DarkGreen;

            SELECTED_CURRENCY = "ETB";
            FEE_AMOUNT = subscriptionPlanInformation.FeeInETB;
            IS_YEARLY = false;
        }

        private void ETBYearlySelected(object sender, EventArgs e)
        {
            GrayFrames();
            ETBYearlyFrame.BorderColor = Color.DarkGreen;

            SELECTED_CURRENCY = "ETB";
            FEE_AMOUNT = subscriptionPlanInformation.YearlyFeeInETB;
            IS_YEARLY = true;
        }

        private void USDMonthlySelected(object sender, EventArgs e)
        {
            GrayFrames();
            USDMonthlyFrame.BorderColor = Color.DarkGreen;

            SELECTED_CURRENCY = "USD";
            FEE_AMOUNT = subscriptionPlanInformation.FeeInUSD;
            IS_YEARLY = false;
        }

        private void USDYearlySelected(object sender, EventArgs e)
        {
            GrayFrames();
            USDYearlyFrame.BorderColor = Color.DarkGreen;

            SELECTED_CURRENCY = "USD";
            FEE_AMOUNT = subscriptionPlanInformation.YearlyFeeInUSD;
            IS_YEARLY = true;
        }

        private async void OnContinueClicked(object sender, EventArgs e)
        {
            // Passes the values from the most recent selection.
            var membersPage = new SelectSubscriptionMembersPage(subscriptionPlanInformation, SELECTED_CURRENCY, FEE_AMOUNT, IS_YEARLY);
            await Navigation.PushAsync(membersPage);
        }
    }
}
