/*
 * Shows a confirmation message for a completed wallet transfer, and returns the user to the first
 * page of the navigation stack.
 */
using System;
using ZenteTo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Wallet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransactionSuccessPage : ContentPage
    {
        public TransactionSuccessPage(DependantInformation dependantInformation, WalletHistory walletHistory)
        {
            // This must run before lblSuccess is used, since it creates the page's named controls.
            InitializeComponent();
            // Both arguments are dereferenced here, so a null one throws.
            lblSuccess.Text = "You have successfully Transferred " + walletHistory.Amount.ToString() + " ETB to " + dependantInformation.FullName + ". Your Transaction Number is " + walletHistory.WalletHistoryId.ToString() + ". Thank You for using our service";
        }

        private async void GoBack(object sender, EventArgs e)
        {
            // This drops every page stacked above the root.
            await Navigation.PopToRootAsync();
        }
    }
}
