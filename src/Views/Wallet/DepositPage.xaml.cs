/*
 * Xamarin.Forms deposit page that fetches banks into a selectable list and the user's profile when
 * it is built, then checks the entered amount and submits it through ApiServices. A successful
 * deposit opens a confirmation page with the returned record, and a failed one shows an alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenteTo.Models;
using ZenteTo.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Wallet
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DepositPage : ContentPage
	{
		ApiServices _apiServices = new ApiServices();
		List<Bank> Banks = new List<Bank>();
		WelrenexProfile welrenexProfile;
		public DepositPage()
		{
			InitializeComponent();

			// setBanks is async void and not awaited, so the constructor returns before the bank
			// list and profile arrive.
			setBanks();
		}

		public async void setBanks()
        {
			Banks = await _apiServices.GetBanks();
			BanksList.ItemsSource = Banks;
			welrenexProfile = await _apiServices.GetWelrenexProfile();
		}

		async void AmountInserted(object sender, EventArgs e)
        {
			var amount = Amount.Text;
			bool result = false;

			if (!string.IsNullOrEmpty(amount))
            {
				try
                {
					// Text that is not a number throws into the catch below. For example, "49.99"
					// shows the minimum message and "50" passes.
					if(decimal.Parse(amount) < 50)
                    {
						// A height of 20 shows the error label and a height of 0 hides it.
						AmountError.HeightRequest = 20;
						AmountError.Text = "Mininum Amount to Deposit is 50 ETB";
						result = false;
                    }
                    else
                    {
						AmountError.HeightRequest = 0;
						result = true;
					}
                }
                catch
                {
					AmountError.HeightRequest = 20;
					AmountError.Text = "Invalid Value.";
					result = false;
				}
			}
            else
            {
				AmountError.HeightRequest = 20;
				AmountError.Text = "Insert Amount you want to Deposit.";
				result = false;
			}

			if(result)
            {
				busyIndicator.IsRunning = true;
				busyIndicator.IsVisible = true;
				var wHistory = await _apiServices.DepositMoney(decimal.Parse(amount));
				busyIndicator.IsRunning = false;
				busyIndicator.IsVisible = false;
				// A null result from the service is treated as a failed deposit.
				if (wHistory != null)
                {
					await Navigation.PushAsync(new DepositSuccess(wHistory));
                }
                else
                {
					await DisplayAlert("Deposit Failed", "Creating Deposit in to your account failed Try again.", "Ok");
				}
            }
        }

		async void CancelTransfer(object sender, EventArgs e)
        {
			await Navigation.PopToRootAsync();
        }

		private void OnBankSelected(object sender, SelectionChangedEventArgs e)
        {
			var selectedBank = e.CurrentSelection.FirstOrDefault() as Bank;
		}
	}
}
