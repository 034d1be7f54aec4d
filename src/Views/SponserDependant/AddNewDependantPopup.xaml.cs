/*
 * Looks up a person from the search box text and, when one is found who is not the signed-in
 * patient, opens a confirmation popup to add them as a dependant. While the user types, the
 * country code field is shown for empty text or text that starts with a digit. A busy indicator is
 * shown during the lookup.
 */
using ZenteTo.Models;
using Rg.Plugins.Popup.Services;
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Pages;
using ZenteTo.Services;

namespace ZenteTo.Views.SponserDependant
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddNewDependantPopup : PopupPage
    {
        ApiServices _apiServices = new ApiServices();
        public AddNewDependantPopup()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Example traces: "5551" shows countryCode, "ann" hides it, and cleared text shows it
        /// again.
        /// </summary>
        private void SearchValueChanged(object sender, TextChangedEventArgs e)
        {
            if(!string.IsNullOrEmpty(searchText.Text))
            {
                if(searchText.Text.Length > 0)
                {
                    if(char.IsDigit(searchText.Text[0]))
                    {
                        countryCode.IsVisible = true;
                    }
                    else
                    {
                        countryCode.IsVisible = false;
                    }
                }
                else
                {
                    countryCode.IsVisible = true;
                }
            }
            else
            {
                countryCode.IsVisible = true;
            }
        }
        private async void SearchUser(object sender, EventArgs e)
        {
            var searchText = this.searchText.Text;
            // Only null text skips the lookup; an empty string is still sent to the service.
            if(searchText != null)
            {
                busyIndicator.IsRunning = true;
                busyIndicator.IsVisible = true;
                var response = await _apiServices.GetDependantInformation(searchText);
                var patientId = await SecureStorage.GetAsync("PatientId");
                // The indicator is hidden before any alert or popup, whatever the response.
                busyIndicator.IsRunning = false;
                busyIndicator.IsVisible = false;
                if(response != null)
                {
                    // The stored patient ID is compared as a string; a match means the user
                    // searched for themselves.
                    if(patientId == response.PatientId.ToString())
                    {
                        await DisplayAlert("Cannot Add Yourself", "You cannot add yourself as dependant of yours.", "Ok");
                    }
                    else
                    {
                        var newDependantConfirmPopup = new AddDependantConfirmPage(response);
                        // The push is not awaited, so the handler returns while the confirmation
                        // popup opens.
                        PopupNavigation.Instance.PushAsync(newDependantConfirmPopup);
                    }
                }
                else
                {
                    await DisplayAlert("", "Unable to get user information. Please try again.", "OK");
                }
            }
        }
    }
}
