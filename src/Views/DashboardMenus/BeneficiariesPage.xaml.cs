/*
 * Shows the signed-in sponsor's dependants in a list and lets the user remove one or add a new
 * one. The sponsor id is read from secure storage under "PatientId". setDependants reloads the
 * whole list from the API; it runs from the constructor, after a successful delete, and whenever
 * the add popup closes. The list is never edited locally. Loading and deleting share one busy
 * indicator.
 */
using Rg.Plugins.Popup.Services;
using ZenteTo.Models;
using ZenteTo.Services;
using ZenteTo.Views.SponserDependant;
using System;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.DashboardMenus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BeneficiariesPage : ContentPage
    {
        ApiServices _apiServices = new ApiServices();
        ObservableCollection<DependantInformation> dependants;
        public BeneficiariesPage()
        {
            InitializeComponent();
            setDependants();
        }

        /// <summary>
        /// Because this is async void, the constructor and other callers continue before the data
        /// arrives, and the list keeps its old items until the awaited call returns.
        /// </summary>
        public async void setDependants()
        {
            busyIndicatorList.IsRunning = true;
            busyIndicatorList.IsVisible = true;
            var id = await SecureStorage.GetAsync("PatientId");
            dependants = new ObservableCollection<DependantInformation>();
            //pass sponserid
            dependants = await _apiServices.GetDependantUnderSponser(id);
            listDependents.ItemsSource = dependants;
            busyIndicatorList.IsRunning = false;
            busyIndicatorList.IsVisible = false;
        }

        private async void DeleteDependant(object sender, EventArgs e)
        {
            ImageButton item = sender as ImageButton;
            // The button's CommandParameter is expected to carry the row's DependantInformation,
            // which identifies the dependant to delete.
            DependantInformation selectedDependant = item.CommandParameter as DependantInformation;

            bool answer = await DisplayAlert("Confirm Delete", $"Are You sure you want to delete Dependant {selectedDependant.FullName}?", "Yes", "No");
            // removed stays false when the user answers No, so neither result alert appears; the
            // else-if on answer separates a declined delete from a failed one.
            bool removed = false;
            if (answer)
            {
                busyIndicatorList.IsRunning = true;
                busyIndicatorList.IsVisible = true;
                pageLayout.Opacity = 0.7;
                var id = await SecureStorage.GetAsync("PatientId");
                // The stored id is parsed to an int here, so a non-numeric value throws a
                // FormatException.
                SponserAndDependant sponserAndDependant = new SponserAndDependant() { SponserId = Int32.Parse(id), DependantId = selectedDependant.PatientId };
                removed = await _apiServices.DeleteSponserDependant(sponserAndDependant);
            }
            // The indicator and opacity are reset on every path, including a declined delete.
            busyIndicatorList.IsRunning = false;
            busyIndicatorList.IsVisible = false;
            pageLayout.Opacity = 1;
            if (removed)
            {
                await DisplayAlert("Dependant Removed", $"Dependant {selectedDependant.FullName} Removed Successfully.", "Ok");
                setDependants();
            }
            else if (answer)
            {
                await DisplayAlert("Dependant Removal failed", $"Removing Dependant {selectedDependant.FullName} Failed. Please Try again.", "Ok");
            }

        }

        protected override void OnAppearing()
        {
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor(Color.White);
            base.OnAppearing();
        }
        private void FlyOutOpener(object sender, EventArgs e)
        {
            Shell.Current.FlyoutIsPresented = true;
        }
        private void AddNewDependantPopup(object sender, EventArgs e)
        {
            Views.SponserDependant.AddNewDependantPopup dependantPopup = new Views.SponserDependant.AddNewDependantPopup();
            PopupNavigation.Instance.PushAsync(dependantPopup);
            // Disappearing fires however the popup is closed, so the list is refetched even when
            // nothing was added.
            dependantPopup.Disappearing += (sender2, e2) =>
            {
                setDependants();
            };
        }
        private async void BackClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
