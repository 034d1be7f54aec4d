/*
 * Lists the sponsors linked to the signed-in patient and lets the user unlink one. The patient id
 * is read from secure storage under "PatientId" and sent to ApiServices, both to load the list and
 * to delete a link. The constructor starts the first load, and a successful delete reloads the
 * list.
 */
using ZenteTo.Models;
using ZenteTo.Services;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.SponserDependant
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SponsersPage : ContentPage
    {
        List<DependantInformation> sponsers;
        ApiServices _apiServices = new ApiServices();
       
        public SponsersPage()
        {
            InitializeComponent();
            setSponsers();
        }

        protected override void OnAppearing()
        {
            // Sets the status bar colour each time the page appears, not only once at
            // construction.
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor(Color.White);
            base.OnAppearing();
        }

        /// <summary>
        /// Async void, so the constructor does not wait for it. The busy indicator stays visible
        /// until the API call returns.
        /// </summary>
        public async void setSponsers()
        {
            busyIndicatorList.IsRunning = true;
            busyIndicatorList.IsVisible = true;
            var patientId = await SecureStorage.GetAsync("PatientId");
            sponsers = new List<DependantInformation>();
            sponsers = await _apiServices.GetSponsersOfDependent(patientId);
            busyIndicatorList.IsRunning = false;
            busyIndicatorList.IsVisible = false;
            // A null result and an empty list both fall to the else branch, which clears the list
            // and shows the no-data label.
            if (sponsers != null && sponsers.Count > 0)
            {
                listSponsers.ItemsSource = sponsers;
            }
            else
            {
                listSponsers.ItemsSource = null;
                lblNoData.IsVisible = true;
            }
        }

        async void DeleteSponser(object sender, EventArgs e)
        {
            ImageButton btn = sender as ImageButton;
            // The tapped row's DependantInformation is read from the button's CommandParameter.
            var selectedSponser = btn.CommandParameter as DependantInformation;
            var response = await DisplayAlert("Confirm Delete", "Are You sure you want to remove Sponser " + selectedSponser.FullName + "?", "Yes", "No");
            bool removed = false;
            if (response)
            {
                var patientId = await SecureStorage.GetAsync("PatientId");
                // The link to delete pairs the current patient, as dependant, with the selected
                // row's PatientId, as sponsor.
                SponserAndDependant sponserDependant = new SponserAndDependant()
                {
                    DependantId = Int32.Parse(patientId),
                    SponserId = selectedSponser.PatientId
                };
                removed = await _apiServices.DeleteSponserDependant(sponserDependant);
            }
            // removed stays false when the user answers "No", so neither alert below is shown in
            // that case.
            if(removed)
            {
                await DisplayAlert("Sponsor Removed","Sponsor "+ selectedSponser.FullName+ " Removed from your account Successfully.","Ok");
                // Reloads from the API so that the removed sponsor disappears from the list.
                setSponsers();
            }
            else if (response)
            {
                await DisplayAlert("Failed", "Removing Sponsor " + selectedSponser.FullName + " Failed. Please Try again.", "Ok");
            }
        }

        void FlyOutOpener(System.Object sender, System.EventArgs e)
        {
            // Opens the Shell flyout menu.
            Shell.Current.FlyoutIsPresented = true;
        }

    }
}
