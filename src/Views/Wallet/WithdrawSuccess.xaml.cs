/*
 * Shows a confirmation page for a started withdrawal, putting the amount and transaction number
 * from a wallet history entry into a label, and returns to the navigation root.
 */
using System;
using ZenteTo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Wallet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WithdrawSuccess : ContentPage
    {
        public WithdrawSuccess(WalletHistory walletHistory)
        {
            // Must run before lblSuccess is used, since it loads the XAML that creates the label.
            InitializeComponent();
            lblSuccess.Text = $"Your Withdraw for amount {walletHistory.Amount} ETB is initiated successfully. Your wallet is updated as soon as you collect the money from us. Your Transaction Number is {walletHistory.WalletHistoryId}.";
		}
        async void GoBack(object sender, EventArgs e)
        {
            // Pops every page above the root, not only this one.
            await Navigation.PopToRootAsync();
        }
	}
}
