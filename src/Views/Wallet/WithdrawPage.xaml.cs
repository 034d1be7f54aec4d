/*
 * Withdrawal page that checks a typed amount against a 50 ETB minimum and the balance given at
 * construction, then asks ApiServices to withdraw it. AmountInserted carries the flow: it
 * validates the entry text, shows any message by giving the error label height, and for a valid
 * amount shows the busy indicator, awaits the service, then either pushes a success page with the
 * returned history or shows an alert. The _withdrawing flag is shared state that makes repeated
 * events return early while a request is pending.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenteTo.Services;

namespace ZenteTo.Views.Wallet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WithdrawPage : ContentPage
    {
        public WithdrawPage(decimal balance)
        {
            InitializeComponent();

            // The balance is kept as the upper limit checked in AmountInserted.
            _balance = balance;
        }

        private void WithdrawInCashSelected(object sender, System.EventArgs e)
        {
            frameWithdrawInCash.BorderColor = Color.DarkGreen;
        }

        private async void CancelWithdraw(object sender, System.EventArgs e)
        {
            await Navigation.PopToRootAsync();
        }

        private async void AmountInserted(object sender, System.EventArgs e)
        {
            // Ignores further triggers while a request is awaited, so one entry cannot start two
            // withdrawals.
            if (_withdrawing) return;
            var amount = Amount.Text;
            var valid = false;

            if (!string.IsNullOrEmpty(amount))
            {
                try
                {
                    // Non-numeric text such as "abc" throws here and is caught below; with a
                    // balance of 120, "30" fails the minimum, "150" fails the balance check and
                    // "100" passes.
                    if (decimal.Parse(amount) < 50)
                    {
                        AmountError.HeightRequest = 20;
                        AmountError.Text = "Mininum Amount to transfer is 50 ETB";
                        valid = false;
                    }
                    else if (decimal.Parse(amount) > _balance)
                    {
                        AmountError.HeightRequest = 20;
                        AmountError.Text = "You have no sufficient Balance to transfer this much.";
                        valid = false;
                    }
                    else
                    {
                        // Height 0 collapses the error label, while 20 in the other branches makes
                        // it visible.
                        AmountError.HeightRequest = 0;
                        valid = true;
                    }
                }
                catch
                {
                    AmountError.HeightRequest = 20;
                    AmountError.Text = "Invalid Value.";
                    valid = false;
                }
            }
            else
            {
                AmountError.HeightRequest = 20;
                AmountError.Text = "Insert Amount you want to Withdraw.";
                valid = false;
            }

            if (valid)
            {
                _withdrawing = true;
                busyIndicator.IsRunning = true;
                busyIndicator.IsVisible = true;

                // The text already parsed during validation, so this second parse does not throw.
                var walletHistory = await _apiServices.WithdrawMoney(decimal.Parse(amount));

                busyIndicator.IsRunning = false;
                busyIndicator.IsVisible = false;

                // A null result is treated as a failed withdrawal.
                if (walletHistory != null)
                {
                    await Navigation.PushAsync(new WithdrawSuccess(walletHistory));
                }
                else
                {
                    await DisplayAlert("Deposit Failed", "Creating Withdraw in to your account failed Try again.", "Ok");
                }
                _withdrawing = false;
            }

        }

        private ApiServices _apiServices = new ApiServices();
        private decimal _balance = decimal.Zero;
        private bool _withdrawing;
    }
}
