/*
 * Collects card and billing details and submits a Stripe charge for either a subscription payment
 * or a medical package payment handed to the constructor. The constructor starts loading
 * currencies without waiting, then shows the normalized fee in the title. PayViaStripe checks the
 * expiry and currency and shows a waiting popup. It then sends a StripeInformation to the
 * ApiServices method matching the payment, reports the outcome and clears its busy flag. As the
 * card number is typed, CardNumberInserted swaps the brand icon.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using ZenteTo.Helper;
using ZenteTo.Models;
using ZenteTo.Services;
using ZenteTo.Views.Templates;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Services
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StripePaymentPage : ContentPage
    {
        private ApiServices _apiServices = new ApiServices();
        /// <summary>
        /// These two only feed the title label; the charged currency is read from CurrencyPicker,
        /// and the amount is not sent in StripeInformation.
        /// </summary>
        decimal TOTAL_FEE; string SELECTED_CURRENCY; 
        UserSubscriptionPayment userSubscriptionPayment;
        UserMedicalPackagePayment userMedicalPackagePayment;
        /// <summary>
        /// Set only after input passes validation and cleared after the popups close, so repeated
        /// taps during a charge return at once.
        /// </summary>
        bool paying;

        public StripePaymentPage(UserSubscriptionPayment usp = null, UserMedicalPackagePayment _userMedicalPackagePayment = null)
        {
            InitializeComponent();
            // This async void call is not awaited, so the picker is filled some time after
            // construction; until then SelectedItem stays null and PayViaStripe refuses to pay.
            setCurrencies();
            userSubscriptionPayment = usp;
            userMedicalPackagePayment = _userMedicalPackagePayment;
            var decimalConverter = new DecimalTrailingConverter();
            if (usp!=null)
            {
                TOTAL_FEE = DecimalConverter(usp.TotalFee); SELECTED_CURRENCY = usp.Currency;
                lblPayTitle.Text ="Pay "+SELECTED_CURRENCY+" "+TOTAL_FEE.ToString();
                BindingContext = new ViewModels.CreditCardPageViewModel();
            }else if(userMedicalPackagePayment!=null)
            {
                TOTAL_FEE =DecimalConverter(userMedicalPackagePayment.TotalFee); SELECTED_CURRENCY = userMedicalPackagePayment.Currency;
                lblPayTitle.Text = "Pay " + SELECTED_CURRENCY + " " + TOTAL_FEE.ToString();
                BindingContext = new ViewModels.CreditCardPageViewModel();
            }

            
        }
        public async void setCurrencies()
        {
            var currencies = await _apiServices.GetCurrencies();
            if (currencies != null)
            {
                if (currencies.Count > 0)
                {
                    CurrencyPicker.ItemsSource = currencies;

                    try
                    {
                       
                        // FirstOrDefault yields null when "USD" is absent, leaving nothing
                        // selected.
                        CurrencyPicker.SelectedItem = currencies.FirstOrDefault(s=>s=="USD");
                    }
                    catch
                    {

                    }
                }
            }
        }
        protected override void OnAppearing()
        {
            
         // The status bar colour comes from a platform service resolved through DependencyService
         // each time the page appears.
         DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor(Color.White);
            base.OnAppearing();
        }
        public decimal DecimalConverter(decimal value)
        {
            // Whole amounts have their trailing zeros removed by dividing by a one with many zero
            // decimals, so 5.00 becomes 5 and the title reads "Pay USD 5".
            if (value % 1 == 0)
            {
               return value = value / 1.0000000000000000000000000000m;
            }
            // Other amounts are rounded to two places through text, e.g. 12.3456 formats as
            // "12.35" and parses back to 12.35.
            return Convert.ToDecimal(string.Format("{0:F2}", value));
        }
        public async void PayViaStripe()
        {
            if (paying) return;
            var expiry = ExpiryDate.Text;
            // The Contains("/") test comes before the Split indexing, so [1] always exists when it
            // is reached; "07/27" passes, while "7/" fails because its year part is empty.
            if (string.IsNullOrEmpty(expiry) || !expiry.Contains("/") || CurrencyPicker.SelectedItem == null
                || !long.TryParse(expiry.Split('/')[0], out _) || !long.TryParse(expiry.Split('/')[1], out _))
            {
                await DisplayAlert("", "Payment failed. Check your information and try again.", "Ok");
                return;
            }
            var ccnumber = CardNumber.Text;
            // This assumes the "##/##" mask, so the month is before the slash and the year is a
            // two-digit value after it. Convert.ToInt64 would throw on empty or non-digit text, so
            // such a month or year is refused above.
            var exp_month = expiry.Split('/')[0];
            var exp_year = expiry.Split('/')[1];
            var cvv = CVV.Text;


            // The flag is raised only after validation, so a rejected form never blocks later
            // attempts.
            paying = true;
            await PopupNavigation.PushAsync(new WaitingPopup("Please wait ..."), false);
            var stripeInfo = new StripeInformation()
            {
                CardNumber = CardNumber.Text,
                Currency = CurrencyPicker.SelectedItem.ToString(),
                ExpirationMonth = Convert.ToInt64(exp_month),
                ExpirationYear = Convert.ToInt64(exp_year),
                CVC = CVV.Text,
                FullName = FullName.Text,
                City = City.Text,
                Country = SelectedCountry.Text,
                AddressLine1 = AddressLine1.Text,
                AddressLine2 = AddressLine2.Text,
                PostalCode = PostalCode.Text,
                State = State.Text
            };
            // The package payment is tested first; each branch copies its own payment id into
            // stripeInfo before calling its own ApiServices method.
            if(userMedicalPackagePayment != null)
            {
                stripeInfo.UserPackagePaymentId = userMedicalPackagePayment.UserMedicalPackagePaymentId;
                if (await _apiServices.MakePackageStripePayment(stripeInfo))
                {
                    await DisplayAlert("", "Payment is successfull. Purchase successfully completed.", "Ok");
                    // On success the whole navigation stack is popped back to the root page.
                    await Navigation.PopToRootAsync();
                }
                else
                {
                    await DisplayAlert("", "Payment failed. Check your information and try again.", "Ok");
                }
            }else if(userSubscriptionPayment!=null)
            {
                stripeInfo.UserSubscriptionPaymentId = userSubscriptionPayment.UserSubscriptionPaymentId;
                if (await _apiServices.MakeStripePayment(stripeInfo))
                {
                    await DisplayAlert("", "Payment is successfull. Your subscription is successfully activated.", "Ok");
                    await Navigation.PopToRootAsync();
                }
                else
                {
                    await DisplayAlert("", "Payment failed. Check your information and try again.", "Ok");
                }
            }
           
            // Any failure while closing the waiting popup is ignored so that the flag below is
            // still cleared.
            try { await PopupNavigation.PopAllAsync(true); } catch { }
            paying = false;
        }


        /// <summary>
        /// The payment runs fire-and-forget. A tap while a payment is under way is ignored.
        /// </summary>
        private void PayButton_Clicked(object sender, EventArgs e)
        {
            // The returned task is not observed.
            PayViaStripe();
        }
        /// <summary>
        /// Each pattern needs a prefix plus several more digits, so a Visa icon shows from the
        /// seventh digit on, e.g. "4111111".
        /// </summary>
        public static Regex visaRegex = new Regex("^4[0-9]{6,}$");
        /// <summary>
        /// The alternatives are grouped, so each one is anchored at both ends. Keep this test after
        /// the Visa and Amex checks, because their order decides which icon wins.
        /// </summary>
        public static Regex masterRegex = new Regex("^(?:5[1-5][0-9]{5,}|222[1-9][0-9]{3,}|22[3-9][0-9]{4,}|2[3-6][0-9]{5,}|27[01][0-9]{4,}|2720[0-9]{3,})$");
        public static Regex dinnersRegex = new Regex("^3(?:0[0-5]|[68][0-9])[0-9]{4,}$");
        public static Regex discoverRegex = new Regex("^6(?:011|5[0-9]{2})[0-9]{3,}$");
        public static Regex jcbRegex = new Regex("^(?:2131|1800|35[0-9]{3})[0-9]{3,}$");
        /// <summary>
        /// Matches 34 or 37 prefixes, e.g. "3712345", which the Diners pattern cannot match because
        /// it only takes 30–35, 36 and 38.
        /// </summary>
        public static Regex amexRegex = new Regex("^3[47][0-9]{5,}$");


        private void CardNumberInserted(object sender, TextChangedEventArgs e)
        {
            // Dashes are stripped before matching so formatted input like "4111-111" is tested as
            // "4111111".
            var currentText = CardNumber.Text.ToString().Replace("-", string.Empty);

            // The first pattern that matches decides the icon, in the order Visa, Amex,
            // Mastercard, Diners, Discover, JCB.
            if (visaRegex.IsMatch(currentText))
            {
                CardIcon.Source = "ic_visa.png";

            }
            else if (amexRegex.IsMatch(currentText))
            {
                CardIcon.Source = "ic_amex.png";
            }
            else if (masterRegex.IsMatch(currentText))
            {
                CardIcon.Source = "ic_mastercard.png";
            }
            else if (dinnersRegex.IsMatch(currentText))
            {
                CardIcon.Source = "ic_dinnersclub.png";
            }
            else if (discoverRegex.IsMatch(currentText))
            {
                CardIcon.Source = "ic_discover.png";
            }
            else if (jcbRegex.IsMatch(currentText))
            {
                CardIcon.Source = "ic_jcb.png";
            }
            else
            {
                // Shown while too few digits are typed or no brand prefix matches.
                CardIcon.Source = "nocards.png";
            }
        }

        private async void BackButtonClicked(object sender, EventArgs e)
        {
            // Pops only this page, unlike a successful payment, which returns to the root.
            await Navigation.PopAsync();
        }
    }
}
