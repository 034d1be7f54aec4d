/*
 * Collects a verification code for the phone number in the passed RegistrationModel and submits it
 * either as a phone check for an existing user or as a full registration. The constructor shows
 * the number and starts a countdown that keeps the resend button hidden until it reaches zero. A
 * successful resend restarts the countdown. VerifyCode joins the four boxes, calls ApiServices
 * behind a waiting popup, and turns the returned string into an alert. Only the "ok" result wipes
 * app properties and secure storage and replaces the root page with login.
 */
using System;
using ZenteTo.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using ZenteTo.Models;

namespace ZenteTo.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhoneConfirmationPage : ContentPage
    {
        RegistrationModel registrationModel;
        /// <summary>
        /// Selects VerifyPhone instead of RegisterAsync and the matching success wording. It
        /// defaults to false, so callers registering a new user need not pass it.
        /// </summary>
        bool existinguser;
        ApiServices _apiServices = new ApiServices();

        public PhoneConfirmationPage(RegistrationModel _registrationModel,bool _existinguser=false)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            registrationModel = _registrationModel;
            existinguser = _existinguser;
            setupFields();

            lblTryAgain.IsVisible = true;
            lblTimer.IsVisible = true;
            // Starts a 30-second countdown: the first tick shows 00:29 and the thirtieth shows
            // 00:00 and stops it.
            StartTimer(0, 30);
        }

        protected override async void OnAppearing()
        {
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor((Color)Application.Current.Resources["PrimaryColor"]);
            base.OnAppearing();
        }

        public async void setupFields()
        {
            lblVerification.Text = "Please type the verification code sent to " + registrationModel.PhoneNumber;
        }

        async void VerifyCode(object sender, EventArgs e)
        {
            try
            {
                await PopupNavigation.Instance.PushAsync(new Templates.WaitingPopup("Please Wait ..."), false);
                string userId = await SecureStorage.GetAsync("UserId");
                string phoneNumber = await SecureStorage.GetAsync("PhoneNumber");
                // An empty box adds nothing, so the code can be shorter than four characters. The
                // code is also stored on the model because RegisterAsync receives the whole model.
                string vcode = box1.Text + box2.Text + box3.Text + box4.Text;
                registrationModel.verificationCode = vcode;

                string result;

                if (existinguser)
                {
                    result = await _apiServices.VerifyPhone(registrationModel.UserId, registrationModel.PhoneNumber, vcode);
                }
                else
                {
                    result = await _apiServices.RegisterAsync(registrationModel);
                }
                

                // Popups are closed before any alert so the waiting popup does not cover the
                // dialog.
                try
                {
                    await PopupNavigation.PopAllAsync();
                }
                catch { } //maybe no existing popup

                // Results are matched as exact strings. Any other value, including null, falls
                // through to the generic failure alert.
                if (result == "ok")
                {
                    if (existinguser)
                        await DisplayAlert("Phone Number verified", "Your Phone Number is verified successfully. Now you can login to your account.", "OK");
                    else
                        await DisplayAlert("", "Your Registration is completed successfully. Now you can login to your account.", "Ok");
                   
                    Application.Current.Properties.Clear();
                    SecureStorage.RemoveAll();

                    Application.Current.MainPage = new NavigationPage(new LoginPage());

                }
                else if (result == "expired")
                {
                    await DisplayAlert("", $"Code is expired. Resend code and try again.", "Ok");
                }
                else if (result == "invalidcode")
                {
                    await DisplayAlert("", $"Invalid Code.", "Ok");
                }
                else { 
                    await DisplayAlert("Failed", "Phone Number verification failed. Try again.", "OK"); 
                }
            }
            catch
            {
                // Any exception from the popup or API calls ends here. The popups are closed again
                // because the waiting popup may still be open.
                try
                {
                    await PopupNavigation.PopAllAsync();
                }
                catch { }
                await DisplayAlert("Failed", "Phone Number verification failed. Try again.", "OK");
            }

        }

        async void ResendCode(object sender, EventArgs e)
        {
            // Only a true result restarts the countdown. On false the resend button stays visible
            // so the user can retry.
            bool codeSent = await _apiServices.PhoneVerificationRequest(registrationModel.PhoneNumber);
            if (codeSent)
            {
                lblTryAgain.IsVisible = true;
                lblTimer.IsVisible = true;
                StartTimer(0, 30);
            }
            else
            {
                await DisplayAlert("Failed", "Unable to send verification code. Try again.", "OK");
            }

        }


        /// <summary>
        /// Each box moves focus to the next once it holds text, and the last box drops focus,
        /// giving a typing chain from box1 to box4.
        /// </summary>
        void box1_changed(object sender, TextChangedEventArgs e)
        {

            if (box1.Text != null)
            {
                box2.Focus();
            }
        }

        void box2_changed(object sender, TextChangedEventArgs e)
        {

            if (box2.Text != null)
            {
                box3.Focus();
            }
        }

        void box3_changed(object sender, TextChangedEventArgs e)
        {
            if (box3.Text != null)
            {
                box4.Focus();
            }
        }

        void box4_changed(object sender, TextChangedEventArgs e)
        {
            if (box4.Text != null)
            {
                box4.Unfocus();
            }
        }

        /// <summary>
        /// Focusing a box empties it, so tapping a filled box lets the user retype that digit.
        /// </summary>
        void box1_focused(object sender, FocusEventArgs e)
        {
            box1.Text = null;
        }

        void box2_focused(object sender, FocusEventArgs e)
        {
            box2.Text = null;
        }

        void box3_focused(object sender, FocusEventArgs e)
        {
            box3.Text = null;
        }

        void box4_focused(object sender, FocusEventArgs e)
        {
            box4.Text = null;
        }

        public void StartTimer(int min, int sec)
        {

            btnResendCode.IsVisible = false;
            lblTimer.IsVisible = true;

            // The callback captures counter, so each call to StartTimer keeps its own count.
            int counter = sec;

            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                // The count is kept here, where the stop check below reads it. Label and button
                // changes must run on the UI thread, because Device.StartTimer callbacks are not
                // guaranteed to be on it.
                counter--;
                // Seconds borrow from minutes. With StartTimer(1, 0), the first tick makes counter
                // -1, which becomes 59 with min at 0, shown as 00:59.
                if (counter < 0)
                {
                    counter = 59;
                    min--;
                    // When the minutes also run out, the count is pinned at 00:00 so the stop
                    // check below fires.
                    if (min < 0)
                    {
                        min = 0;
                        sec = 0;
                        counter = 0;
                    }
                }

                var time = $"{min:00}:{counter:00}";
                Device.BeginInvokeOnMainThread(() => lblTimer.Text = time);

                // Returning false ends the Device.StartTimer repeats, and returning true below
                // keeps the one-second ticks going.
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

                return true;
            });
        }

        /// <summary>
        /// Removes this page from the navigation stack and returns to the page beneath it.
        /// </summary>
        async void ClosePage(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

    }
}
