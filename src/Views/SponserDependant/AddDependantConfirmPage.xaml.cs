/*
 * Confirms adding a dependant to the signed-in sponsor's account. The constructor shows the
 * dependant's card number, name and phone, and keeps their patient id. Confirming pairs that id
 * with the sponsor id from secure storage and sends the pair through ApiServices.AddDependant,
 * with a busy overlay shown during the call. On success it closes all popups, and on failure it
 * shows an alert. Cancel pops only the top popup.
 */
using ZenteTo.Models;
using ZenteTo.Services;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.SponserDependant
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddDependantConfirmPage
    {
        ApiServices _apiServices = new ApiServices();
        /// <summary>
        /// Set by the constructor so that AddDependant can send it as DependantId.
        /// </summary>
        public int dependantId;

        public AddDependantConfirmPage(DependantInformation dependantInfo)
        {
            InitializeComponent();

            CardNumber.Text = dependantInfo.CardNumber;
            FullName.Text = dependantInfo.FullName;
            PhoneNumber.Text = dependantInfo.PhoneNumber;
            dependantId= dependantInfo.PatientId;
        }

        async void Cancel_Task(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync();
        }

        async void AddDependant(object sender, EventArgs e)
        {
            busyIndicatorLayout.IsVisible = true;
            busyIndicator.IsRunning = true;
            popupPageLayout.Opacity = .9;

            // The sponsor is the signed-in patient. Int32.Parse throws if the stored value is
            // missing or not numeric.
            var patientId = await SecureStorage.GetAsync("PatientId");
            SponserAndDependant sponserAndDependant = new SponserAndDependant();
            sponserAndDependant.SponserId = Int32.Parse(patientId);
            sponserAndDependant.DependantId = dependantId;

            
            var result = await _apiServices.AddDependant(sponserAndDependant);

            // The overlay is cleared before either alert so the message appears over the normal
            // page.
            busyIndicatorLayout.IsVisible = false;
            busyIndicator.IsRunning = false;
            popupPageLayout.Opacity = 1;

            if (result)
            {
                await DisplayAlert("Dependent Added", "New Dependent is added to your account.", "OK");
                // PopAllAsync clears the whole popup stack, not just this page.
                await PopupNavigation.PopAllAsync();
            }
            else
            {
                await DisplayAlert("Failed", "Adding dependent to your account failed. Please try again.", "OK");
            }
        }

    }
}
