/*
 * Shows medical service categories and a list of phone numbers the user can tap to dial. The
 * constructor loads categories once behind a waiting popup, while the phone list is fetched again
 * each time the page appears. Tapping a category frame opens a services list page for that
 * category's services. Tapping a number frame opens the platform phone dialer, or shows an alert
 * with the number if dialing fails.
 */
using Rg.Plugins.Popup.Services;
using ZenteTo.Models;
using ZenteTo.Services;
using ZenteTo.Views.Account;
using ZenteTo.Views.Templates;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Services
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MedicalServiceCategoriesPage : ContentPage
    {
        ObservableCollection<Package> Packages = new ObservableCollection<Package>();
        ApiServices _apiServices = new ApiServices();

        public MedicalServiceCategoriesPage()
        {
            InitializeComponent();
            setCategories();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so the phone list is fetched again each time the page
            // comes back into view.
            SetData();
        }

        public async void SetData()
        {
            List<WelrenexPhoneNumber> result = await _apiServices.GetWelrenexPhones();
            // A null or empty result keeps whatever items source the layout already had.
            if (result !=null && result.Count > 0)
            {
                BindableLayout.SetItemsSource(callListLayout, result);
            }
        }

        public async void setCategories()
        {
            // The popup goes up without animation before the fetch and is removed once the
            // categories are bound.
            await PopupNavigation.PushAsync(new WaitingPopup("Loading Services..."), false);
            ObservableCollection<MedicalCategoriesWithServices> categories
                = await _apiServices.GetMedicalServiceCategories();
            if (categories !=null)
            {
                listCategories.ItemsSource = categories;
            }
            // The popup is closed whether or not categories arrived, and any error from closing it
            // is swallowed.
            try { await PopupNavigation.PopAllAsync(); } catch { }
        }

       

        async void BackClicked(Object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
         async void CategorySelected(Object sender, EventArgs e)
        {
            // The tapped Frame's BindingContext carries the category; any other context type gives
            // null, so nothing is opened.
            MedicalCategoriesWithServices item = (sender as Frame).BindingContext as MedicalCategoriesWithServices;
            if(item !=null)
            {
                MedicalServicesListPage details = new MedicalServicesListPage(item.Services);
                await Navigation.PushAsync(details);
            }
           
        }


        public async Task Call(string number)
        {
            try
            {
                // Both catch blocks include the number in the alert so the user can dial it by
                // hand.
                PhoneDialer.Open(number);
            }
            catch (Xamarin.Essentials.FeatureNotSupportedException ex)
            {
                await this.DisplayAlert("", "Phone dialer not supported on your phone. Please call to " + number , "Ok");
            }
            catch (Exception)
            {
                // Other error has occurred.
                await this.DisplayAlert("", "Unable to open the phone dialer. Please call to " + number, "Ok");
            }
        }

        private void CallCallCenter(object sender, EventArgs e)
        {
            callListLayout.IsVisible = true;
            callsContainer.HeightRequest = 50;
        }

        private void CallTapped(object sender, EventArgs e)
        {
            WelrenexPhoneNumber item = (sender as Frame).BindingContext as WelrenexPhoneNumber;
            if (item != null)
            {
                // Call is not awaited, so the handler returns before any alert is dismissed.
                Call(item.PhoneNumber);
            }
        }
    }
}
