/*
 * Shows a list of banks to pay by, for either a subscription payment or a medical package payment,
 * and hands the chosen bank on to a confirmation page. The constructor records both payments,
 * takes the total fee from whichever is set and starts loading banks from the API. Selecting a
 * bank reveals the amount and its details, and confirming passes both payments and the bank
 * forward.
 */
using ZenteTo.Models;
using ZenteTo.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;

namespace ZenteTo.Views.Services
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectBankPage : ContentPage
    {
        public SelectBankPage(UserSubscriptionPayment _usp = null, UserMedicalPackagePayment _userMedicalPackagePayment=null)
        {
            InitializeComponent();
            this.usp = _usp;
            this.userMedicalPackagePayment = _userMedicalPackagePayment;
            // When both payments are given, the subscription fee wins; when neither is given,
            // TOTAL_AMOUNT stays 0.
            if(usp != null)
            {
                TOTAL_AMOUNT = _usp.TotalFee;
            }
            else if(userMedicalPackagePayment != null)
            {
                TOTAL_AMOUNT = userMedicalPackagePayment.TotalFee;
            }
            // The load runs without being awaited, so the constructor returns before the list is
            // filled.
            setBanks();
        }
        decimal TOTAL_AMOUNT;
        ApiServices _apiServices = new ApiServices();
        List<Bank> Banks = new List<Bank>();
        UserSubscriptionPayment usp;
        Bank SELECTED_BANK;
        WelrenexProfile welrenexProfile;
        UserMedicalPackagePayment userMedicalPackagePayment;
        string baseURL = App.baseUrl;
        public async void setBanks()
        {
            Banks = await _apiServices.GetBanks();
            foreach (Bank item in Banks)
            {
                // A logo such as "~\img\a.png" becomes "/img/a.png", then baseURL plus
                // "/img/a.png"; other logos are left unchanged.
                if (item.Logo.StartsWith("~"))
                {
                    var logoPath = item.Logo.Replace("\\", "/");
                    logoPath = logoPath.Remove(0, 1);
                    item.Logo = baseURL + logoPath;
                }
            }
            BanksList.ItemsSource = Banks;
            welrenexProfile = await _apiServices.GetWelrenexProfile();
        }
        protected override async void OnAppearing()
        {
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor(Color.White);
            base.OnAppearing();
         
        }
        private async void BackButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
        private void CBEFrameClicked(object sender, EventArgs e)
        {
        }
        private void OnBankSelected(object sender, SelectionChangedEventArgs e)
        {
            var bank = e.CurrentSelection.FirstOrDefault() as Bank;
            if (bank != null)
            {
                SELECTED_BANK = bank;
                // The amount shown is the total fixed in the constructor, not a value taken from
                // the bank.
                Amount.Text = this.TOTAL_AMOUNT.ToString();
                // The description spans bind Name and WelrenexAccountNumber from the selected
                // Bank.
                DescriptionLayout.BindingContext = bank;
                DescriptionLayout.IsVisible = true;
            }
        }
        private async void OnConfirmButtonClicked(object sender, EventArgs e)
        {
            // Nothing happens beyond the alert until a bank has been selected.
            if (SELECTED_BANK != null)
            {
                BankPaymentConfirmationPage bankPaymentConfirmationPage = new BankPaymentConfirmationPage(this.usp, this.userMedicalPackagePayment, SELECTED_BANK);
                await Navigation.PushAsync(bankPaymentConfirmationPage);
            }
            else
            {
                await DisplayAlert("", "Please select Payment Option.", "Ok");
            }
        }
        private async void PayLaterClicked(object sender, EventArgs e)
        {
            // Paying later leaves the payment flow by returning to the navigation root.
            await Navigation.PopToRootAsync();
        }
    }
}
