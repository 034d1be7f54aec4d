/*
 * Shows the signed-in patient's dependants from the API and lets the user remove one after
 * confirming, or add one through a popup. The patient id is read from secure storage each time it
 * is needed. setDependants refreshes the list. It runs when the page is built, after a successful
 * delete and whenever the add popup closes. The busy indicator is shown while a load or delete is
 * in progress.
 */
using System;
using System.Collections.ObjectModel;
using ZenteTo.Models;
using ZenteTo.Services;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.SponserDependant
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DependentsPage : ContentPage
    {
        ApiServices _apiServices = new ApiServices();
        /// <summary>
        /// Holds the list bound to listDependents; each reload replaces it with a new collection
        /// instead of changing items in place.
        /// </summary>
        ObservableCollection<DependantInformation> dependants;
        public DependentsPage()
        {
            InitializeComponent();
            setDependants();
        }
        /// <summary>
        /// Shows the indicator, reads the stored PatientId, fetches that sponsor's dependants and
        /// binds them. Being async void, callers carry on before the load finishes.
        /// </summary>
        public async void setDependants()
        {
            busyIndicatorList.IsRunning = true;
            busyIndicatorList.IsVisible = true;

            string patientId = await SecureStorage.GetAsync("PatientId");
            #region Display Dependants
            dependants = new ObservableCollection<DependantInformation>();
            dependants = await _apiServices.GetDependantUnderSponser(patientId);
            
            listDependents.ItemsSource = dependants;
            #endregion
            busyIndicatorList.IsRunning = false;
            busyIndicatorList.IsVisible = false;
        }
        //Delete Dependant
        async void DeleteDependant(object sender, EventArgs e)
        {
            // Each row's delete button carries its dependant in CommandParameter, which tells the
            // handler which row was tapped.
            ImageButton dep = sender as ImageButton;
            var selectedDependant = dep.CommandParameter as DependantInformation;

            bool result = await DisplayAlert("Confirm Delete", "Are You sure you want to delete Dependant " + selectedDependant.FullName + "?", "Yes", "No");
            // Stays false when the user answers No; only a confirmed delete that failed shows the
            // failure alert.
            bool deleted = false;
            if (result)
            {
                busyIndicatorList.IsRunning = true;
                busyIndicatorList.IsVisible = true;
                pageLayout.Opacity = 0.7;

                string patientId = await SecureStorage.GetAsync("PatientId");

                //Delete Dependant from DB
                SponserAndDependant spon = new SponserAndDependant
                {
                    SponserId = int.Parse(patientId),
                    DependantId = selectedDependant.PatientId
                };

                // The link is identified by the sponsor id, parsed from the stored string with
                // int.Parse (which throws if it is not numeric), and the dependant's PatientId.
                deleted = await _apiServices.DeleteSponserDependant(spon);
            }

            // Runs on both answers; on No the indicator was never shown, so this is a no-op.
            busyIndicatorList.IsRunning = false;
            busyIndicatorList.IsVisible = false;
            pageLayout.Opacity = 1;

            if (deleted)
            {
                await DisplayAlert("Dependant Removed", "Dependant " + selectedDependant.FullName + " Removed Successfully.", "Ok");
                // Reloads so the removed dependant leaves the list.
                setDependants();
            }
            else if (result)
            {
                await DisplayAlert("Dependant Removal failed", "Removing Dependant " + selectedDependant.FullName + " Failed. Please Try again.", "Ok");
            }
        }

        //On Appearing color status bar
        protected override void OnAppearing()
        {
            // Asks the platform service to make the status bar white every time the page appears.
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor(Color.White);
            base.OnAppearing();
        }
        void FlyOutOpener(object sender, EventArgs e)
        {
            Shell.Current.FlyoutIsPresented = true;
        }

        void AddNewDependantPopup(object sender, EventArgs e)
        {
            
                var popup = new AddNewDependantPopup();
                PopupNavigation.Instance.PushAsync(popup);

                // Reloads when the popup closes for any reason, whether or not a dependant was
                // added.
                popup.Disappearing += (sender2, e2) =>
                {
                    setDependants();
                };


            
            
        }
    }
}
