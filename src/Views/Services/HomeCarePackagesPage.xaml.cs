using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using ZenteTo.Models;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using ZenteTo.Services;
using ZenteTo.Views.Templates;
using ZenteTo.Helper;

namespace ZenteTo.Views.Services
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HomeCarePackagesPage : ContentPage
	{
        /// <summary>
        /// One ApiServices instance serves both fetches in setData for the life of the page.
        /// </summary>
        ApiServices _apiServices = new ApiServices();

		public HomeCarePackagesPage()
		{
			InitializeComponent();
            // setData is async void and is not awaited, so the constructor returns at once while
            // the waiting popup stays up until both lists have loaded.
            setData();
		}

        async void BackClicked(object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        protected async override void OnAppearing()
        {
            // This runs on every appearance, including a return from a pushed plan page, so the
            // status bar is recoloured each time.
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor((Color)Application.Current.Resources["PrimaryDarkColor"]);
            base.OnAppearing();

        }

        public async void setData()
        {
            // The popup is pushed without animation and is removed by PopAllAsync after both
            // requests finish.
            await PopupNavigation.PushAsync(new WaitingPopup("Loading ..."), false);

            List<WelrenexPhoneNumber> phoneNumberList = await _apiServices.GetWelrenexPhones();
            // The phone list is bound only when it is non-null and non-empty; otherwise
            // callListLayout keeps its current items.
            if (phoneNumberList != null && phoneNumberList.Count > 0)
            {
                BindableLayout.SetItemsSource(callListLayout, phoneNumberList);
            }

            List<SubscriptionPlanInformation> subscriptionPlanList = await _apiServices.GetSubscriptionPlans();
            // The plan list is assigned even when the call returns null.
            subscriptionList.ItemsSource = subscriptionPlanList;
            // Any exception from PopAllAsync is swallowed, so it does not escape this async void
            // method.
            try
            {
                await PopupNavigation.PopAllAsync();

            }
            catch
            {

            }
        }

        void SubscribeToServiceClicked(System.Object sender, System.EventArgs e)
        {
            // The button's CommandParameter carries its plan; a missing or non-plan parameter is
            // ignored.
            var plan = (sender as Button).CommandParameter as SubscriptionPlanInformation;
            if (plan != null)
            {
                var selectSubscriptionPlanPage = new SelectSubscriptionPlanPage(plan);
                Navigation.PushAsync(selectSubscriptionPlanPage);
            }
        }

        /// <summary>
        /// Both failure branches show the number so the user can dial it by hand.
        /// </summary>
        public async System.Threading.Tasks.Task Call(string number)
        {
            try
            {
                PhoneDialer.Open(number);
            }
            catch (FeatureNotSupportedException ex)
            {
                // Phone Dialer is not supported on this device.
                await DisplayAlert("", "Phone dialer not supported on your phone. Please call to " + number, "Ok");
            }
            catch (Exception ex)
            {
                // Other error has occurred.
                await DisplayAlert("", "Unable to open the phone dialer. Please call to " + number, "Ok");
            }
        }

        void CallCallCenter(System.Object sender, System.EventArgs e)
        {
            callListLayout.IsVisible = true;
            // The container is held at a height of 50 once the call list is shown.
            callsContainer.HeightRequest = 50;
        }

        void CallTapped(System.Object sender, System.EventArgs e)
        {
            Frame frame = sender as Frame;
            WelrenexPhoneNumber number = frame.BindingContext as WelrenexPhoneNumber;
            if(number != null)
            {
                // Call is not awaited, so any failure alert appears after this handler returns.
                Call(number.PhoneNumber);
            }
        }

        async void SubscriptionNameTapped(System.Object sender, System.EventArgs e)
        {
            Frame frame = (sender as Frame);
            SubscriptionPlanInformation plan = frame.BindingContext as SubscriptionPlanInformation;
            await Navigation.PushAsync(new HomeCarePackageDetailsPage(plan));

        }
    }
}
