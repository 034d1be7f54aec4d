/*
 * Shows a dependant's details and a transfer amount for the user to confirm. On Confirm, it looks
 * up the dependant's user id and asks ApiServices for a wallet transfer. A returned wallet history
 * opens the success page, and a null result shows an alert. Cancel goes back to the navigation
 * root.
 */
using ZenteTo.Helpers;
using ZenteTo.Models;
using ZenteTo.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Wallet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferConfirmationPage : ContentPage
    {
        string dependantId;
        decimal _amount;
        DependantInformation _dependantInformation;
        /// <summary>
        /// Stays set for the whole of ConfirmTransfer, including while an alert is open or the
        /// success page is being pushed, and is cleared only at its end.
        /// </summary>
        bool transferring;
        private ApiServices _apiServices = new ApiServices();
        public TransferConfirmationPage(DependantInformation dependantInformation,decimal amount,string description)
        {
            InitializeComponent();
            FullName.Text = dependantInformation.FullName;
            PhoneNumber.Text = dependantInformation.PhoneNumber;
            CardNumber.Text = dependantInformation.CardNumber;
            // Kept as a string because that is the form GetPatientUserId takes.
            dependantId = dependantInformation.PatientId.ToString();
            _amount = amount;
            // Decimal ToString keeps the value's scale and uses the current culture, so 12.50m
            // shows as "12.50" rather than "12.5".
            Amount.Text = amount.ToString();
            Description.Text = description;
            _dependantInformation = dependantInformation;
        }

        /// <summary>
        /// Two calls in sequence: resolve the dependant's user id, then transfer. A null from
        /// either step shows the same failure alert. A tap on Confirm while the calls run is
        /// ignored.
        /// </summary>
        private async void ConfirmTransfer(object sender, EventArgs e)
        {
            if (transferring) return;
            transferring = true;
            busyIndicator.IsRunning = true;
            busyIndicator.IsVisible = true;
            var patientUserId = await _apiServices.GetPatientUserId(dependantId);
            if (patientUserId !=null)
            {
                var walletHistory = await _apiServices.WalletTransfer(patientUserId,_amount);
                // Hidden before branching so the indicator is not left spinning under the alert or
                // behind the success page.
                busyIndicator.IsRunning = false;
                busyIndicator.IsVisible = false;
                if (walletHistory !=null)
                {
                    await Navigation.PushAsync(new TransactionSuccessPage(_dependantInformation,walletHistory));
                }
                else
                {
                    await DisplayAlert("", "Transaction failed. Please try again.", "Ok");
                }
            }

            else
            {
                await DisplayAlert("", "Transaction failed. Please Try again.", "Ok");
            }
            // Runs after both outcomes, so Confirm can be used again if the user returns to this
            // page.
            busyIndicator.IsRunning = false;
            busyIndicator.IsVisible = false;
            transferring = false;
        }
        private async void CancelTransfer(object sender, EventArgs e)
        {
            // Pops to the root rather than one page back, so earlier pages in the transfer flow
            // are removed too.
            await Navigation.PopToRootAsync();
        }
    }
}
