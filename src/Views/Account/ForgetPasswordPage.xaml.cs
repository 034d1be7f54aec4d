/*
 * Starts a password reset from a phone number. The number is checked, sent through ApiServices,
 * and the reply either opens the phone verification page or shows an alert. The same digit rule
 * runs when the field loses focus and when the button is pressed.
 */
using ZenteTo.Services;
using ZenteTo.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using ZenteTo.Models;

namespace ZenteTo.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgetPasswordPage : ContentPage
    {
        ApiServices _apiServices = new ApiServices();

        public ForgetPasswordPage()
        {
            InitializeComponent();
        }
        protected async override void OnAppearing()
        {

            // Sets the status bar to the app's PrimaryColor resource each time the page appears.
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor((Color)Application.Current.Resources["PrimaryColor"]);

            base.OnAppearing();
        }

        async void btnForgetPassword(object sender, EventArgs e)
        {

            string phoneNumber = PhoneNumber.Text;

            // The number must have at least eight characters, all digits. So "12345678" passes,
            // while "1234567" or "+1234567" fails and the frame is tinted.
            if (string.IsNullOrEmpty(phoneNumber) || phoneNumber.Length < 8 || !phoneNumber.All(char.IsDigit))
            {
                PhoneNumberFrame.BackgroundColor = Color.FromHex("FFCCCB");
            }
            else
            {

                PhoneNumberFrame.BackgroundColor = Color.White;
                // CountryCode shows the bound code with a "+" prefix and the local number's leading
                // zero is dropped, so a code of 44 and number 012345678 gives "+44-12345678".
                phoneNumber = CountryCode.Text + "-" + PhoneNumber.Text.TrimStart('0');

                await PopupNavigation.Instance.PushAsync(new Templates.WaitingPopup("Please Wait ..."), true);

                // The result is dynamic: a PhoneVerify on success, otherwise a status value that
                // is compared below.
                dynamic result = await _apiServices.ForgetPassword(phoneNumber);
                try
                {
                    // Errors from closing the popup are swallowed, so the reply is still handled.
                    await PopupNavigation.Instance.PopAllAsync(true);
                }
                catch
                {

                }

                if (result is PhoneVerify)
                {
                    await Navigation.PushAsync(new ForgetPagePhoneVerificationPage(result));
                }
                else
                {

                    // Only "notfound" gets its own message. Any other reply that is not a
                    // PhoneVerify shows the generic retry alert.
                    if (result == "notfound")
                    {
                        await DisplayAlert("", "Account with provided phone number not found", "Ok");
                    }
                    else
                    {
                        await DisplayAlert("", "Unable to process your request. Please try again.", "Ok");
                    }

                }

            }
        }
        private void PhoneNumberTextBox_Unfocused(object sender, FocusEventArgs e)
        {
            var phoneNumber = PhoneNumber.Text;
            // Repeats the button's check so the frame shows validity as soon as the field is left.
            if (string.IsNullOrEmpty(phoneNumber) || phoneNumber.Length < 8 || !phoneNumber.All(char.IsDigit))
            {
                PhoneNumberFrame.BackgroundColor = Color.FromHex("FFCCCB");
            }
            else
            {
                PhoneNumberFrame.BackgroundColor = Color.White;
            }
        }

        private async void ClosePage(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
