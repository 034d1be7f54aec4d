/*
 * Code-behind for a sign-in screen. Login checks that both fields have text, calls the API and
 * branches on the returned outcome string. An unconfirmed account is sent to phone verification. A
 * successful one has its user record, wallet (created if missing) and patient profile fetched, and
 * their values written to SecureStorage. The app shell then becomes the main page, unless a
 * password change is forced. The remaining handlers animate the floating placeholders, toggle
 * password masking and navigate to the forgot-password, registration and welcome pages.
 */
using ZenteTo.Models;
using ZenteTo.Services;
using ZenteTo.Views.Templates;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {

        /// <summary>
        /// Taken from static values on App when the page is constructed; the browser routes open
        /// these.
        /// </summary>
        public string privacyUrl = App.PrivacyPolicyURL;
        public string termsUrl = App.TermsOfUseURL;
        /// <summary>
        /// Prefix joined with the profile image path to build the stored ImageLink value.
        /// </summary>
        string baseURL = App.baseUrl;


        /// <summary>
        /// One service instance per page; every call in Login goes through it.
        /// </summary>
        ApiServices _apiServices = new ApiServices();
        /// <summary>
        /// The navigation bar is hidden before the view is built. The tap handler is attached after
        /// InitializeComponent because lblForgetPassword is only assigned there.
        /// </summary>
        public LoginPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            lblForgetPassword.GestureRecognizers.Add(new TapGestureRecognizer((view) =>
            {
                RouteToForgetPassword();
            }));



        }

        protected override async void OnAppearing()
        {
            // Runs on every appearance, so the status bar is recolored when returning from pushed
            // pages too; the cast throws if the resource is not a Color.
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor((Xamarin.Forms.Color)Application.Current.Resources["PrimaryDarkColor"]);
            base.OnAppearing();

        }


        private async void RouteToForgetPassword()
        {
           
           

            await this.Navigation.PushAsync(new ForgetPasswordPage());
            return;
        }

        /// <summary>
        /// Any exception becomes an alert instead of escaping this async void method.
        /// </summary>
        private async void RouteToPrivacyPolicy()
        {
            try
            {
                await Browser.OpenAsync(this.privacyUrl, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception ex)
            {
                await DisplayAlert("", "An unexpected error occured. No browser may be installed on the device.", "Ok");
            }
        }
        /// <summary>
        /// Same pattern as the privacy route, using the terms URL.
        /// </summary>
        private async void RouteToTermsOfUser()
        {
            try
            {
                await Browser.OpenAsync(this.termsUrl, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception ex)
            {
                await DisplayAlert("", "An unexpected error occured. No browser may be installed on the device.", "Ok");
            }
        }



        private async void RouteToRegister(object sender, EventArgs e)
        {

            await this.Navigation.PushAsync(new RegistrationPage());
        }

        /// <summary>
        /// Validation only checks for null or empty text, so a whitespace-only name passes. Both
        /// checks write to the same loginError label, so the password check runs second and its
        /// message wins when both fields are empty.
        /// </summary>
        private async void Login(object sender, EventArgs e)
        {

            String userName = UserName.Text;
            String password = Password.Text;

            // These flags are true when the field has text. Login proceeds
            // only when both are true.
            bool validPassword = false;
            bool validUserName = false;

            if (string.IsNullOrEmpty(userName))
            {
                loginError.HeightRequest = 20;
                loginError.Text = "Insert Your UserName to login";
                validUserName = false;
            }
            else
            {
                loginError.HeightRequest = 0;
                validUserName = true;
            }

            if (string.IsNullOrEmpty(password))
            {
                loginError.HeightRequest = 20;
                loginError.Text = "Insert Your Password to login";
                validPassword = false;
            }
            else
            {
                // Keeps the username error visible when the name is empty but the password is
                // filled; without this guard a filled password would hide it.
                if (validUserName)
                {
                    loginError.HeightRequest = 0;
                }
                validPassword = true;
            }


            if (validUserName && validPassword)
            {
                // The indicator is shown only after both fields pass.
                busyIndicator.IsRunning = true;
                busyIndicator.IsVisible = true;
                    
                // The outcome is matched against exact strings. Null and any unrecognized value
                // both fall through to the generic failure alert.
                string signInOutCome = await _apiServices.LoginAsync(userName, password);
                if (signInOutCome == "forbidden")
                {
                    await DisplayAlert("", "Username or password Incorrect. Check your credentials and try again", "Ok");
                }
                else if(signInOutCome == "notconfirmed")
                {
                   
                    // For an unconfirmed account the user record supplies the phone number and id.
                    // A code is requested for that number, and only if it was sent does the phone
                    // confirmation page open with that data.
                    ApplicationUser userData = await _apiServices.GetUserDataByUserNameAsync(userName);
                    if (userData != null)
                    {
                       string phoneNumber =  userData.PhoneNumber;
                       string userId = userData.Id;

                       bool codeSent = await _apiServices.PhoneVerificationRequest(phoneNumber);
                        if (codeSent)
                        {
                            RegistrationModel registrationData = new RegistrationModel()
                            {
                                PhoneNumber = phoneNumber,
                                UserId = userId
                            };
                            await this.Navigation.PushAsync(new PhoneConfirmationPage(registrationData,true));
                        }
                        else
                        {
                            await DisplayAlert("", "Unable to verify your account. Try again", "Ok");
                        }
                    }
                    else
                    {
                        await DisplayAlert("", "Unable to verify your account. Try again", "Ok");
                    }
                }
                else if (signInOutCome == "success")
                {
                    loginError.HeightRequest = 0;
                  
                    ApplicationUser userData = await _apiServices.GetUserDataByUserNameAsync(userName);
                    // Hidden here because this branch ends with the return below and never reaches
                    // the shared reset at the end of the method.
                    busyIndicator.IsRunning = false;
                    busyIndicator.IsVisible = false;
                    if (userData != null)
                    {
                        bool validWallet = false;
                        // A missing wallet is created on the spot; validWallet ends true only if a
                        // wallet exists after the lookup or creation.
                        Models.Wallet wallet = await _apiServices.GetUserWallet(userData.Id);
                        if (wallet == null)
                        {
                            wallet = await _apiServices.CreateWallet(userData.Id);
                            if (wallet != null)
                            {

                                validWallet = true;
                            }

                        }
                        else
                        {
                            validWallet = true;
                        }

                        if (validWallet)
                        {
                               // The patient profile supplies the PatientId, name, card number and
                               // role flags stored below.
                               Patient userProfile = await _apiServices.GetAllPatientDataByUserIdAsync(userData.Id);
                        if (userProfile != null)
                        {
                                int patientId = userProfile.PatientId;
                                // These values are written before the main page is built, since it
                                // runs right after. Any exception here ends the sign-in with the failure
                                // alert and skips the "logged" flag below. A null PhoneNumber, FirstName,
                                // LastName or CardNumber throws and stops the remaining writes.
                                try
                                {
                                    await SecureStorage.SetAsync("UserId", userData.Id.ToString());
                                    await SecureStorage.SetAsync("PhoneNumber", userData.PhoneNumber.ToString());
                                    await SecureStorage.SetAsync("PatientId", patientId.ToString());

                                    // Country is the only profile field that is optional here;
                                    // when it is null, no write happens and any value stored by an
                                    // earlier sign-in remains.
                                    if (userProfile.Country != null)
                                    {
                                        await SecureStorage.SetAsync("Country", userProfile.Country.ToString());
                                    }
                                    await SecureStorage.SetAsync("FullName", userProfile.FirstName.ToString() + " " + userProfile.LastName.ToString());
                                    await SecureStorage.SetAsync("CardNumber", userProfile.CardNumber.ToString());
                                    await SecureStorage.SetAsync("WalletId", wallet.WalletId.ToString());


                                    // IsDependant is tested first, so a profile flagged as both
                                    // dependant and sponsor is stored as "dependent".
                                    if (userProfile.IsDependant)
                                    {
                                        await SecureStorage.SetAsync("userType", "dependent");
                                    }
                                    else if (userProfile.IsSponser)
                                    {
                                        await SecureStorage.SetAsync("userType", "sponser");
                                    }
                                    else
                                    {
                                        await SecureStorage.SetAsync("userType", "patient");
                                    }

                                    // The stored image path is turned into a URL. Backslashes
                                    // become slashes, and the first character is dropped before
                                    // appending to the base URL. For example, "\img\a.png" becomes
                                    // "img/a.png", so the result is baseURL + "img/a.png". An
                                    // empty path is skipped like a missing one.
                                    string userProfileImage = userProfile.Image;
                                    if (!string.IsNullOrEmpty(userProfileImage)) {
                                        userProfileImage = userProfileImage.Replace(@"\", @"/");
                                        userProfileImage = userProfileImage.Remove(0, 1);

                                        string imageLink = baseURL + userProfileImage;
                                        await SecureStorage.SetAsync("ImageLink", imageLink);
                                    }


                                
                                    // The change-password page is pushed before "logged" is
                                    // written and before the shell is shown. The keys above are
                                    // already stored at that point.
                                    if (userData.ForcePasswordChange)
                                    {
                                      
                                        await this.Navigation.PushAsync(new ChangePasswordPage());
                                        return;
                                    }

                                // Written last, so it is only set once every earlier write has
                                // succeeded.
                                await SecureStorage.SetAsync("logged", "true");
                                }
                                catch
                                {
                                    await DisplayAlert("", "Login Failed. Please try again.", "Ok");
                                    return;
                                }


                                try
                                {
                                    // Failure to show the popup is ignored so that the shell still
                                    // replaces the login page.
                                    await PopupNavigation.PushAsync(new WaitingPopup("Loading ..."), false);

                                }
                                catch
                                {

                                }

                                // Registered before AppShell is constructed.
                                DependencyService.Register<MockDataStore>();
                                // Replacing MainPage drops the whole login navigation stack.
                                Application.Current.MainPage = new AppShell();

                            }
                            else
                            {
                                await DisplayAlert("", "Login Failed. Please try again.", "Ok");
                            }

                        }
                        else
                        {
                            await DisplayAlert("", "Login Failed. Please try again.", "Ok");
                        }

                    }
                    else
                    {
                        await DisplayAlert("", "Unable to find your account. Check your information and try again.", "Ok");
                    }
                 

                    // Skips the shared indicator reset below, which the success branch has already
                    // done.
                    return;
                }
                else if (signInOutCome == null)
                {
                    await DisplayAlert("", "Login Failed. Please try again.", "Ok");
                }
                else
                {
                    await DisplayAlert("", "Login Failed. Please try again.", "Ok");
                }

                // Reached for the forbidden, unconfirmed, null and unrecognized outcomes,
                // including after the phone confirmation page is pushed.
                busyIndicator.IsRunning = false;
                busyIndicator.IsVisible = false;
            }

        }
        /// <summary>
        /// Grays the placeholder and slides it up by its own height over 250 ms so it sits above
        /// the entry.
        /// </summary>
        async void PasswordTextBox_Focused(object sender, FocusEventArgs e)
        {


            PasswordPlaceholderLabel.TextColor = Color.Gray;
            Label control = PasswordPlaceholderLabel;

            double translateValue = this.GetPlaceholderDistance(control);

            await control.TranslateTo(0, -translateValue, 250);
        }

        /// <summary>
        /// The placeholder returns to its resting spot only when the field is empty, so it stays
        /// above any typed text.
        /// </summary>
        async void PasswordTextBox_Unfocused(object sender, FocusEventArgs e)
        {


            if (String.IsNullOrEmpty(Password.Text))
            {
                await PasswordPlaceholderLabel.TranslateTo(0, 0, 250);
            }

        }

        /// <summary>
        /// Same floating animation as the password field, applied to the username placeholder.
        /// </summary>
        async void UserNameTextBox_Focused(object sender, FocusEventArgs e)
        {


            UserNamePlaceholderLabel.TextColor = Color.Gray;
            Label control = UserNamePlaceholderLabel;

            double translateValue = this.GetPlaceholderDistance(control);

            await control.TranslateTo(0, -translateValue, 250);
        }

        /// <summary>
        /// Like the password handler, the label drops back only if no username was typed.
        /// </summary>
        async void UserNameTextBox_Unfocused(object sender, FocusEventArgs e)
        {


            if (String.IsNullOrEmpty(UserName.Text))
            {
                await UserNamePlaceholderLabel.TranslateTo(0, 0, 250);
            }

        }

        /// <summary>
        /// Both platform branches add zero, so the result is the label's height; for example, a
        /// label 18 units tall is moved to -18.
        /// </summary>
        private double GetPlaceholderDistance(Label control)
        {
            double translateValue = 0;
            if (Device.RuntimePlatform == "iOS")
            {
                translateValue = 0;
            }
            else
            {
                translateValue = 0;

            }

            translateValue = control.Height + translateValue;
            return translateValue;
        }
        /// <summary>
        /// Flips masking on the password entry. The eye_show icon appears while the text is visible
        /// and eye_cancel while it is masked.
        /// </summary>
        void ToggleShowPassword(object sender, EventArgs e)
        {
            if (Password.IsPassword)
            {
                Password.IsPassword = false;
                IBshowPassword.Source = "eye_show.png";
            }
            else
            {
                Password.IsPassword = true;
                IBshowPassword.Source = "eye_cancel.png";
            }
        }


        /// <summary>
        /// Sets a new NavigationPage rooted at WelcomePage as the main page instead of popping, so
        /// nothing from the current stack is kept.
        /// </summary>
        private async void BackToWelcomePage(object sender, EventArgs e)
        {
            Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new WelcomePage());
            return;
        }
    }
}
