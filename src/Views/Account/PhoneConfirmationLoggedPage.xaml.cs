/*
 * Confirms a new phone number with a four-digit code typed into four entry boxes. The number is
 * read from secure storage under "NewPhoneNumber"; the constructor shows it in the prompt and
 * starts a countdown, and only when the countdown ends does the resend button appear. Verifying
 * joins the boxes, sends them with the stored user id to the API, and on "ok" stores the number as
 * "PhoneNumber" and leaves the page. Resending asks the API for a new code and restarts the
 * countdown.
 */
using Rg.Plugins.Popup.Services;
using ZenteTo.Renderer;
using ZenteTo.Services;
using ZenteTo.Views.Templates;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhoneConfirmationLoggedPage : ContentPage
    {
        private ApiServices _apiServices = new ApiServices();
        public PhoneConfirmationLoggedPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // setupFields is async void, so the constructor does not wait for it and the prompt
            // label is filled in after the page is built.
            setupFields();

            lblTryAgain.IsVisible = true;
            lblTimer.IsVisible = true;
            // With 1 and 59 the first tick shows 01:58, and the count reaches 00:00 after 119
            // ticks of one second each.
            StartTimer(1, 59);
        }

        public async void setupFields()
        {
            string phone = await SecureStorage.GetAsync("NewPhoneNumber");

            lblVerification.Text = "Please type the verification code sent to " + phone;
        }

        //method which gets invoked when the verify button is clicked
        private async void VerifyCode(object sender, EventArgs e)
        {
            try
            {
                await PopupNavigation.PushAsync(new WaitingPopup("Please wait ..."), false);

                string userId = await SecureStorage.GetAsync("UserId");
                string phoneNumber = await SecureStorage.GetAsync("NewPhoneNumber");
                // A box whose Text is null adds nothing to the string, so an incomplete code is
                // sent shorter than four characters.
                string enteredCode = box1.Text + box2.Text + box3.Text + box4.Text;

                string result = await _apiServices.VerifyPhone(userId, phoneNumber, enteredCode);

                // The waiting popup is closed before any alert, and an error while closing it is
                // ignored so the result is still reported.
                try
                {
                    await PopupNavigation.PopAllAsync();
                }
                catch { }

                // Any other result, including null, falls through to the generic failure alert.
                if (result == "ok")
                {
                    // The confirmed number is copied to "PhoneNumber" only here, after the server
                    // accepts the code.
                    await SecureStorage.SetAsync("PhoneNumber", phoneNumber);
                    await DisplayAlert("", "Phone Number verified.", "Ok");

                    await this.Navigation.PopAsync();
                }
                else if (result == "expired")
                {
                    await DisplayAlert("", "Code is expired. Resend code and try again.", "Ok");
                }
                else
                {
                    await DisplayAlert("Failed", "Phone Number verification failed. Try again.", "Ok");
                }
            }
            catch
            {
                // Reached when storage or the API throws; the popup is closed the same way before
                // the failure alert.
                try
                {
                    await PopupNavigation.PopAllAsync();
                }
                catch { }
                await DisplayAlert("Failed", "Phone Number verification failed. Try again.", "Ok");
            }
        }

        //method which gets invoked when the resend button is clicked
        private async void ResendCode(object sender, System.EventArgs e)
        {
            string phone = await SecureStorage.GetAsync("NewPhoneNumber");
            bool codeSent = await _apiServices.PhoneVerificationRequest(phone);
            // When sending fails the countdown is not restarted, so the resend button stays
            // visible for another try.
            if (codeSent)
            {
                lblTryAgain.IsVisible = true;
                lblTimer.IsVisible = true;
                StartTimer(1, 59);
            }
            else
            {
                await DisplayAlert("Failed", "Unable to send verification code. Try again.", "OK");
            }
        }

        /// <summary>
        /// Each filled box moves focus to the next one, from box1 through box4, and box4 drops
        /// focus so entry ends there.
        /// </summary>
        private void box1_changed(object sender, TextChangedEventArgs e)
        {
            if (box1.Text != null)
            {
                box2.Focus();
            }
        }

        private void box2_changed(object sender, TextChangedEventArgs e)
        {

            if (box2.Text != null)
            {
                box3.Focus();
            }
        }

        private void box3_changed(object sender, TextChangedEventArgs e)
        {

            if (box3.Text != null)
            {
                box4.Focus();
            }
        }

        private void box4_changed(object sender, TextChangedEventArgs e)
        {

            if (box4.Text != null)
            {
                box4.Unfocus();
            }

        }

        /// <summary>
        /// Focusing a box clears it; the resulting change event carries null Text, so it does not
        /// move focus on.
        /// </summary>
        private void box1_focused(object sender, FocusEventArgs e)
        {
            box1.Text = null;
        }

        private void box2_focused(object sender, FocusEventArgs e)
        {
            box2.Text = null;
        }

        private void box3_focused(object sender, FocusEventArgs e)
        {
            box3.Text = null;
        }

        private void box4_focused(object sender, FocusEventArgs e)
        {
            box4.Text = null;
        }

        #region timer

        public void StartTimer(int min, int sec)
        {
            btnResendCode.IsVisible = false;
            lblTimer.IsVisible = true;

            int counter = sec;

            // The callback runs once a second on the timer, and the label and button are changed
            // through the main thread.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                // The count is kept here, where the stop check below reads it; the label and the
                // button are changed on the UI thread.
                counter--;
                // Below zero the seconds wrap to 59 and one minute is taken off, so 01:00 is
                // followed by 00:59.
                if (counter < 0)
                {
                    counter = 59;
                    min--;
                    // Past the last minute everything is held at zero, which makes the stop check
                    // below true.
                    if (min < 0)
                    {
                        min = 0;
                        sec = 0;
                        counter = 0;
                    }
                }
                var time = String.Format("{0:00}:{1:00}", min, counter);
                Device.BeginInvokeOnMainThread(() => lblTimer.Text = time);

                // Returning false here ends the timer, hides the countdown labels and shows the
                // resend button.
                if (min == 0 && counter == 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        lblTimer.IsVisible = false;
                        lblTryAgain.IsVisible = false;
                        btnResendCode.IsVisible = true;
                    });
                    return false;
                }

                // runs every sec until you return false     
                return true;
            });

        }

        #endregion

        /// <summary>
        /// Cancel and close both just pop the page without saving the new number.
        /// </summary>
        private async void CancelVerify(object sender, EventArgs e)
        {
            await this.Navigation.PopAsync();
        }

        private async void ClosePage(object sender, EventArgs e)
        {
            await this.Navigation.PopAsync();
        }
    }
}
