/*
 * Drives the wallet transfer amount-entry screen. It shows the chosen dependant's name, phone and
 * card number, then checks the typed amount against a 50 ETB minimum and the balance passed in by
 * the caller. Only when both checks pass does it push a confirmation page carrying the dependant,
 * the parsed amount and the description text. Cancelling returns to the navigation root.
 */
using ZenteTo.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Wallet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnterAmountPage : ContentPage
    {
        /// <summary>
        /// Upper limit for a transfer, set once from the constructor argument.
        /// </summary>
        decimal _balance = 0.0M;
        DependantInformation _dependantInformation = null;
        /// <summary>
        /// selectedDependant is read at once, so a null argument fails here.
        /// </summary>
        public EnterAmountPage(DependantInformation selectedDependant, decimal balance)
        {
            InitializeComponent();
            _balance = balance;
            _dependantInformation = selectedDependant;
            FullName.Text = selectedDependant.FullName;
            PhoneNumber.Text = selectedDependant.PhoneNumber;
            CardNumber.Text = selectedDependant.CardNumber;
        }
        async void AmountInserted(object sender, EventArgs e)
        {
            string amt = Amount.Text;
            bool cont = false;
            if (!string.IsNullOrEmpty(amt))
            {
                try
                {
                    // Text that is not a number makes Parse throw, and the catch below shows the
                    // invalid-value message; for example "49.99" hits this branch, while "50"
                    // moves on to the balance check.
                    if (decimal.Parse(amt) < 50)
                    {
                        // A height of 20 reveals the error label, and a height of 0 hides it
                        // again.
                        AmountError.HeightRequest = 20;
                        AmountError.Text = "Mininum Amount to transfer is 50 ETB";
                        cont = false;
                    }
                    else if (decimal.Parse(amt) > _balance)
                    {
                        AmountError.HeightRequest = 20;
                        AmountError.Text = "You have no sufficient Balance to transfer this much.";
                        cont = false;
                    }
                    else
                    {
                        AmountError.HeightRequest = 0;
                        cont = true;

                    }
                }
                catch
                {
                    AmountError.HeightRequest = 20;
                    AmountError.Text = "Invalid Value.";
                    cont = false;
                }
            }
            else
            {
                AmountError.HeightRequest = 20;
                AmountError.Text = "Insert Amount you want to send.";
                cont = false;
            }
            if (cont)
            {
                // Parsing again cannot fail here, because cont is true only after the same text
                // parsed successfully.
                await Navigation.PushAsync(new TransferConfirmationPage(_dependantInformation, decimal.Parse(amt), Description.Text));
            }
        }
        async void CancelTransfer(object sender, EventArgs e)
        {
            // Returns to the root page, discarding this page and any pages between it and the
            // root.
            await Navigation.PopToRootAsync();
        }
    }
}
