/*
 * Loads wellness packages when the page is built and fills the package list, pricing each package
 * in ETB or USD depending on the phone number kept in secure storage. Each time the page appears,
 * it reloads the call-center numbers into a bindable layout. Tapping a number opens the dialer,
 * and tapping a package pushes a details page.
 */
using Plugin.SimpleAudioPlayer;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenteTo.Services;
using ZenteTo.Models;
using ZenteTo.Views.Templates;

namespace ZenteTo.Views.Services
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WellnessPackagesPage : ContentPage
    {
        ObservableCollection<Package> Packages = new ObservableCollection<Package>();
        ApiServices _apiServices = new ApiServices();
        public WellnessPackagesPage()
        {            
            InitializeComponent();
            // setPackages is async void, so the constructor returns before the packages arrive,
            // and the list is filled when the fetch completes.
            setPackages();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, so coming back from a details page fetches the
            // numbers again.
            SetData();
        }

        public async void SetData()
        {
            var phoneNumbers = await _apiServices.GetWelrenexPhones();
            // On a null or empty result, the layout keeps whatever items it already had.
            if(phoneNumbers != null && phoneNumbers.Count > 0)
            {
                BindableLayout.SetItemsSource(callListLayout, phoneNumbers);
            }
        }

        public async void setPackages()
        {
            await PopupNavigation.PushAsync(new WaitingPopup("Loading Packages..."), false);
            var packages = await _apiServices.GetPackages();
            if(packages != null)
            {
                var number = await SecureStorage.GetAsync("PhoneNumber");
                foreach(var package in packages)
                {
                    package.Descriptions = package.Items.Count().ToString() + " Services";

                    // With no stored number, or one without either prefix, the loop falls through
                    // to USD. For example, "0911..." takes Price in ETB, while "+1..." takes
                    // PriceInUSD.
                    if(number != null)
                    {
                        if(number.StartsWith("+251") || number.StartsWith("09"))
                        {

                            package.SelectedPrice = package.Price;
                            package.SelectedCurrency = "ETB";
                            continue;
                        }
                    }

                    package.SelectedPrice = package.PriceInUSD;
                    package.SelectedCurrency = "USD";
                }
                listPackages.ItemsSource = packages;
            }
            try
            {
                // PopAllAsync closes every open popup, not only the waiting one, and any exception
                // it throws is ignored.
                await PopupNavigation.PopAllAsync();
            }
            catch
            {

            }
        }

        private async void BackClicked(object sender, EventArgs e)
        {
           
                await Navigation.PopAsync();
     
        }

        private async void PackageSelected(object sender, EventArgs e)
        {
            var selected = (sender as Frame).BindingContext as PackageInformation;
            if (selected != null)
            {
                var page = new PackageDetailsPage(selected);
                await Navigation.PushAsync(page);
            }
        }

        public async Task Call(string number)
        {
            try
            {
                PhoneDialer.Open(number);
            }
            catch (FeatureNotSupportedException ex)
            {
                // Only a missing dialer reaches this alert; any other failure is dropped without
                // notice.
                await DisplayAlert("", "Phone dialer not supported on your phone. Please call to " + number, "Ok");
            }
            catch (Exception ex)
            {
                // Other error has occurred.
            }
        }

        private void CallCallCenter(object sender, EventArgs e)
        {
            callListLayout.IsVisible = true;
            // This reveals the list that SetData fills, which stays empty until that call returns
            // numbers.
            callsContainer.HeightRequest = 50;
        }

        private void CallTapped(object sender, EventArgs e)
        {
            var selected = (sender as Frame).BindingContext as WelrenexPhoneNumber;
            if (selected != null)
            {
                // The task is discarded, so the tap handler returns at once and Call handles its
                // own errors.
                _ = Call(selected.PhoneNumber);
            }
        }
    }
}
