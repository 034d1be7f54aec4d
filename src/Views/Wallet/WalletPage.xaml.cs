/*
 * Shows the signed-in user's wallet balance and a list of recent wallet transactions, and opens
 * the transfer, deposit and withdraw pages. Each time the page appears, setData reads the stored
 * user id, loads the wallet and the history through ApiServices, and maps each history entry to a
 * display row. It uses getTransactionTitle and getTransactionIcon to choose that row's text and
 * image. The loaded balance is kept in a field and handed to the transfer and withdraw pages when
 * they open.
 */
using ZenteTo.Models;
using ZenteTo.Services;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Wallet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WalletPage : ContentPage
    {
        ApiServices _apiServices = new ApiServices();
        List<Transaction> transactions;
        /// <summary>
        /// Stays 0 until a wallet loads, so the transfer or withdraw page gets 0 if opened before
        /// loading ends or when no wallet comes back.
        /// </summary>
        private decimal balance = 0.0M;
        public WalletPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // setData is async void and is not awaited, so the page shows at once and the data is
            // reloaded on every appearance.
            setData();
        }

        public async void setData()
        {
            busyIndicatorList.IsVisible = true;
            busyIndicatorList.IsRunning = true;

            // With no stored id the wallet lookup is skipped and the balance label keeps its old
            // text.
            string UserId = await SecureStorage.GetAsync("UserId");

            List<WalletHistory> walletHistories;

            if (UserId != null)
            {
                Models.Wallet userWallet = await _apiServices.GetUserWallet(UserId);

                if (userWallet != null)
                {
                    lblBalance.Text = userWallet.Balance + " ETB";
                    balance = userWallet.Balance;
                }
            }

            // The history is fetched even without a user id; transfer rows are then matched
            // against null.
            walletHistories = await _apiServices.GetWalletHistory();
            if (walletHistories != null)
            {
                int count = 0;
                transactions = new List<Transaction>();
                foreach(var wH in walletHistories)
                {
                    transactions.Add(new Transaction { Title = getTransactionTitle(wH, UserId), Date = wH.DateCreated.ToString(), Icon = getTransactionIcon(wH, UserId), Amount = wH.Amount.ToString() + " ETB", Status = wH.TransactionStatus.ToString() });
                    count++;

                    // count is checked after adding, so the list holds at most 51 rows: after the
                    // 51st entry count is 51 and the loop stops.
                    if (count > 50) { break; }
                }
                listTransactions.ItemsSource = transactions;
                // Each row is given 100 units, so 51 rows ask for a height of 5100.
                listTransactions.HeightRequest = 100*transactions.Count;
                busyIndicatorList.IsVisible = false;
                busyIndicatorList.IsRunning = false;
            }

            // Also hides the indicator when the history call returns null and the list is left
            // unchanged.
            busyIndicatorList.IsVisible = false;
            busyIndicatorList.IsRunning = false;
        }

        /// <summary>
        /// Picks the row text from the entry type; for a transfer it depends on whether the user is
        /// the sender or the receiver. It returns null when a transfer names the user in neither
        /// field or when the type matches none of these cases.
        /// </summary>
        public string getTransactionTitle(WalletHistory walletHistory, string userId)
        {
            if ((walletHistory.Type == TransactionType.Transfer))
            {
                if(walletHistory.SenderId == userId)
                {
                    return "Transferred Money";
                }
                else if (walletHistory.ReceiverId == userId)
                {
                    return "Money Recieved";
                }
            }
            else if ((walletHistory.Type == TransactionType.Deposit))
            {
                return "Money Deposited";
            }
            else if ((walletHistory.Type == TransactionType.Withdraw))
            {
                return "Money Withdrawed";
            }
            else if ((walletHistory.Type == TransactionType.Subscription_Payment))
            {
                return "Subscribed for service";
            }
            else if ((walletHistory.Type == TransactionType.Service_Payment))
            {
                return "For Service Payment";
            }
            return null;
        }

        /// <summary>
        /// Uses the same cases as getTransactionTitle: outgoing money gets the out arrow, incoming
        /// money the in arrow. It returns null in the same cases.
        /// </summary>
        public string getTransactionIcon(WalletHistory walletHistory, string userId)
        {
            if ((walletHistory.Type == TransactionType.Transfer))
            {
                if (walletHistory.SenderId == userId)
                {
                    return "out_arrow.png";
                }
                else if (walletHistory.ReceiverId == userId)
                {
                    return "in_arrow.png";
                }
            }
            else if ((walletHistory.Type == TransactionType.Deposit))
            {
                return "in_arrow.png";
            }
            else if ((walletHistory.Type == TransactionType.Withdraw))
            {
                return "out_arrow.png";
            }
            else if ((walletHistory.Type == TransactionType.Subscription_Payment))
            {
                return "medical_icon.png";
            }
            else if ((walletHistory.Type == TransactionType.Service_Payment))
            {
                return "cart.png";
            }
            return null;
        }

        private async void TransferMoney(System.Object sender, System.EventArgs e)
        {
            // Passes the balance that was loaded when the button was tapped; a later reload does
            // not change the page already opened.
            FindReciever findReciever = new FindReciever(balance);
            await Navigation.PushAsync(findReciever);
        }

        private async void DepositMoney(System.Object sender, System.EventArgs e)
        {
            DepositPage depositPage = new DepositPage();
            await Navigation.PushAsync(depositPage);
        }

        private async void WithdrawMoney(System.Object sender, System.EventArgs e)
        {
            WithdrawPage withdrawPage = new WithdrawPage(balance);
            await Navigation.PushAsync(withdrawPage);
        }

        // Open Hamburger flyout
        private void FlyOutOpener(object sender, EventArgs e)
        {
            Shell.Current.FlyoutIsPresented = true;
        }
    }
}
