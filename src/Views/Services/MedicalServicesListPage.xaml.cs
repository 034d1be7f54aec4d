/*
 * Shows a list of medical services supplied by the caller and, each time the page appears, loads
 * phone numbers into a call list. Taps on list items open a package details page or a request
 * confirmation page. The call-center button reveals the phone list, and tapping a number opens the
 * device dialer, with an alert naming the number where the dialer is unsupported.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ZenteTo.Models;
using ZenteTo.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZenteTo.Views.Services
{
    public partial class MedicalServicesListPage : ContentPage
    {
        ObservableCollection<Package> Packages = new ObservableCollection<Package>();
        ApiServices _apiServices = new ApiServices();

        public MedicalServicesListPage(List<MedicalService> services)
        {
            InitializeComponent();
            listServices.ItemsSource = services;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // SetData is not awaited, so the page is shown before the numbers arrive, and they are
            // fetched again on every appearance.
            SetData();
        }

        public async void SetData()
        {
            var phoneNumbers = await _apiServices.GetWelrenexPhones();
            // When the result is null or empty, the call list keeps whatever items it already had.
            if (phoneNumbers != null && phoneNumbers.Count > 0)
            {
                BindableLayout.SetItemsSource(callListLayout, phoneNumbers);
            }
        }

        private async void BackClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void PackageSelected(object sender, EventArgs e)
        {
            // The tapped frame's binding context is its list item; other context types are
            // ignored.
            var selectedPackage = (sender as Frame).BindingContext as PackageInformation;
            if (selectedPackage != null)
            {
                var page = new PackageDetailsPage(selectedPackage);
                await Navigation.PushAsync(page);
            }
        }

        public async Task Call(string number)
        {
            try
            {
                // Any exception other than FeatureNotSupportedException ends the call without a
                // message.
                PhoneDialer.Open(number);
            }
            catch (FeatureNotSupportedException ex)
            {
                // Phone Dialer is not supported on this device.
                await DisplayAlert("", "Phone dialer not supported on your phone. Please call to " + number, "Ok");
            }
            catch (Exception)
            {
                // Other error has occurred.
            }
        }

        private void CallCallCenter(object sender, EventArgs e)
        {
            callListLayout.IsVisible = true;
            callsContainer.HeightRequest = 50;
        }

        private void CallTapped(object sender, EventArgs e)
        {
            var phoneNumber = (sender as Frame).BindingContext as WelrenexPhoneNumber;
            if (phoneNumber != null)
            {
                // Call is not awaited, so a fallback alert may appear after this handler has
                // returned.
                Call(phoneNumber.PhoneNumber);
            }
        }

        private async void RequestNowClicked(object sender, EventArgs e)
        {
            // The button inherits its row's MedicalService as binding context.
            var selectedService = (sender as Button).BindingContext as MedicalService;
            if(selectedService != null)
            {
                var page = new RequestConfirmationPage(selectedService);
                await Navigation.PushAsync(page);
            }
        }
    }
}
