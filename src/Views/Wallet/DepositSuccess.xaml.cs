/*
 * Confirms a started deposit by writing the given wallet history's amount and id into lblSuccess,
 * and its GoBack handler pops the navigation stack back to the root page.
 */
using ZenteTo.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Wallet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DepositSuccess : ContentPage
    {
        public DepositSuccess(WalletHistory walletHistory)
        {
            // Must run before lblSuccess is used, since it builds the XAML-declared controls.
            InitializeComponent();

            lblSuccess.Text = "Your Deposit for amount " + walletHistory.Amount.ToString() +" ETB is initiated successfully. Pay the amount to finish your deposit process. Your Transaction Number is " + walletHistory.WalletHistoryId.ToString() + ".";
        }

        private async void GoBack(object sender, EventArgs e)
        {
            // Pops all pages down to the root.
            await Navigation.PopToRootAsync();
        }
    }
}
