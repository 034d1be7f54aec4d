/*
 * Lets a user choose a new password after phone verification, then sends it together with the user
 * id and code from that earlier step. SetPassword checks both entries and colors their frames and
 * floating labels to show any errors. Only when both entries pass does it call
 * ApiServices.SetNewPassword, behind a waiting popup. The focus handlers lift each placeholder
 * label by its own height, and the unfocus handlers rerun most of the same checks, so errors
 * appear as soon as the user leaves a field. On success the app's main page is replaced by a login
 * page.
 */
using ZenteTo.Models;
using ZenteTo.Services;
using ZenteTo.Views.Templates;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetNewPasswordPage : ContentPage
    {
        /// <summary>
        /// Holds the UserId and Code from verification; they are read only in SetPassword when
        /// building the request.
        /// </summary>
        PhoneVerify phoneVerify;
        ApiServices _apiServices = new ApiServices();

        /// <summary>
        /// The verification result must not be null, since SetPassword reads its UserId and Code
        /// when submitting.
        /// </summary>
        public SetNewPasswordPage(PhoneVerify _phoneVerify)
        {
            InitializeComponent();
            phoneVerify = _phoneVerify;
        }

        async void SetPassword(System.Object sender, System.EventArgs e)
        {
            // Captured before any await, so the text sent is whatever the field held when the
            // button was tapped.
            string pass = Password.Text;
           

            bool validPassword = false;
            // Error colors are applied first, and only the final else branch restores white and
            // gray, so every failing rule leaves the error styling in place.
            PasswordFrame.BackgroundColor = Color.FromHex("FFCCCB");
            PasswordPlaceholderLabel.TextColor = Color.DarkRed;
            
            // Rules are checked in order and the first failure sets the message: empty, fewer than
            // 6 characters, all digits, all letters. For example "123456" fails the digit rule,
            // "abcdef" fails the letter rule, and "abc123" passes; "ab#$%^" also passes because it
            // is neither all digits nor all letters.
            if (string.IsNullOrEmpty(Password.Text))
            {
                PasswordPlaceholderLabel.Text = "*Password is required";
            }
            else if (Password.Text.Length < 6)
            {
                PasswordPlaceholderLabel.Text = "Password too short";
            }

            else if (Password.Text.All(char.IsDigit))
            {
                PasswordPlaceholderLabel.Text = "Password must be a combination of letter and digits.";

            }
            else if (Password.Text.All(char.IsLetter))
            {
                PasswordPlaceholderLabel.Text = "Password must be a combination of letter and digits.";
            }
            
            else
            {
                PasswordPlaceholderLabel.Text = "Password";
                PasswordFrame.BackgroundColor = Color.White;
                PasswordPlaceholderLabel.TextColor = Color.Gray;
                validPassword = true;
            }


            bool passwordsMatch = false;

            // An empty confirmation or any difference from the password marks the confirm field;
            // the C# string comparison here is exact and case-sensitive.
            if (Password.Text != ConfirmPassword.Text || string.IsNullOrEmpty(ConfirmPassword.Text))
            {
                ConfirmPasswordPlaceholderLabel.Text = "Password doesn't match";
                ConfimPasswordFrame.BackgroundColor = Color.FromHex("FFCCCB");
                ConfirmPasswordPlaceholderLabel.TextColor = Color.DarkRed;
            }
            else
            {
                ConfirmPasswordPlaceholderLabel.Text = "Repeat Password";
                ConfimPasswordFrame.BackgroundColor = Color.White;
                ConfirmPasswordPlaceholderLabel.TextColor = Color.Gray;
                passwordsMatch = true;
            }            

            // Both checks have already run, so both fields show their state even when only one
            // fails; the request is sent only when both flags are true.
            if (validPassword & passwordsMatch)
            {
                SetNewPassword newPassword = new SetNewPassword
                {
                    userId = phoneVerify.UserId,
                    verificationCode = phoneVerify.Code,
                    password = pass
                };

                // The popup is pushed without animation before the call and cleared afterwards by
                // PopAllAsync.
                await PopupNavigation.PushAsync(new WaitingPopup("Please wait ..."), false);
                var passwordSet = await _apiServices.SetNewPassword(newPassword);
                // Any exception while closing popups is ignored so that the result alert still
                // appears.
                try
                {
                    await PopupNavigation.PopAllAsync(true);
                }
                catch
                {
                }

                if (passwordSet)
                {
                    await DisplayAlert("", "Your Password is reseted successfully!. You can login with your new password.", "Ok");
                    // Replacing MainPage drops the whole navigation stack, so back navigation
                    // cannot return to this page.
                    Application.Current.MainPage = new NavigationPage(new LoginPage());
                }
                else
                {
                    await DisplayAlert("", "Unable to reset your password. Please try again.", "Ok");
                }
            }
        }

        /// <summary>
        /// Lifts the label by its full height over 250 ms; the matching Unfocused handler lowers it
        /// again only when the field is empty.
        /// </summary>
        private async void PasswordTextBox_Focused(object sender, FocusEventArgs e)
        {
            PasswordPlaceholderLabel.TextColor = Color.Gray;
            var placeholderLabel = PasswordPlaceholderLabel;
            var distance = this.GetPlaceholderDistance(placeholderLabel);
            await placeholderLabel.TranslateTo(0, -distance, 250);
        }

        //Unfocus And Lose
        private async void PasswordTextBox_Unfocused(object sender, FocusEventArgs e)
        {
            // An empty field drops the label back into the box and marks it red; otherwise the
            // label stays raised and the same length, digit and letter rules as in SetPassword
            // decide the message.
            if (string.IsNullOrEmpty(Password.Text))
            {
                await PasswordPlaceholderLabel.TranslateTo(0, 0, 250);
                PasswordFrame.BackgroundColor = Color.FromHex("FFCCCB");
                PasswordPlaceholderLabel.TextColor = Color.DarkRed;
            }

            else
            {
                PasswordFrame.BackgroundColor = Color.FromHex("FFCCCB");
                PasswordPlaceholderLabel.TextColor = Color.DarkRed;

                if (Password.Text.Length < 6)
                {
                    PasswordPlaceholderLabel.Text = "Password too short";
                }

                else if (Password.Text.All(char.IsDigit))
                {
                    PasswordPlaceholderLabel.Text = "Password must be a combination of letter and digits.";

                }
                else if (Password.Text.All(char.IsLetter))
                {
                    PasswordPlaceholderLabel.Text = "Password must be a combination of letter and digits.";
                }

                else
                {
                    PasswordPlaceholderLabel.Text = "Password";
                    PasswordPlaceholderLabel.TextColor = Color.Gray;
                    PasswordFrame.BackgroundColor = Color.White;
                }
            }
        }

        /// <summary>
        /// IsPassword masks the text; the eye_show icon is set while the text is visible and
        /// eye_cancel while it is masked.
        /// </summary>
        void ToggleShowPassword(System.Object sender, System.EventArgs e)
        {
            if (Password.IsPassword == true)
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
        /// Same toggle as ToggleShowPassword, applied to the confirmation entry and its own icon.
        /// </summary>
        void ToggleShowConfirmPassword(System.Object sender, System.EventArgs e)
        {
            if (ConfirmPassword.IsPassword == true)
            {
                ConfirmPassword.IsPassword = false;
                IBConfirmshowPassword.Source = "eye_show.png";
            }
            else
            {
                ConfirmPassword.IsPassword = true;
                IBConfirmshowPassword.Source = "eye_cancel.png";
            }
        }

        private async void ConfirmPasswordTextBox_Focused(object sender, FocusEventArgs e)
        {
            ConfirmPasswordPlaceholderLabel.TextColor = Color.Gray;
            var placeholderLabel = ConfirmPasswordPlaceholderLabel;
            var distance = this.GetPlaceholderDistance(placeholderLabel);
            await placeholderLabel.TranslateTo(0, -distance, 250);
        }

        //Unfocus And Lose
        private async void ConfirmPasswordTextBox_Unfocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(ConfirmPassword.Text))
            {
                await ConfirmPasswordPlaceholderLabel.TranslateTo(0, 0, 250);
                ConfimPasswordFrame.BackgroundColor = Color.FromHex("FFCCCB");
                ConfirmPasswordPlaceholderLabel.TextColor = Color.DarkRed;
            }
            else if (Password.Text != ConfirmPassword.Text && !string.IsNullOrEmpty(ConfirmPassword.Text))
            {
                ConfirmPasswordPlaceholderLabel.Text = "Password doesn't match";
                ConfimPasswordFrame.BackgroundColor = Color.FromHex("FFCCCB");
                ConfirmPasswordPlaceholderLabel.TextColor = Color.DarkRed;
            }
            else
            {
                ConfirmPasswordPlaceholderLabel.Text = "Repeat Password";
                ConfimPasswordFrame.BackgroundColor = Color.White;
                ConfirmPasswordPlaceholderLabel.TextColor = Color.Gray;
            }
        }

        /// <summary>
        /// Both platform branches add 0.0, so the result equals the label's current rendered
        /// Height; a label 20 units tall is moved up 20 units.
        /// </summary>
        private double GetPlaceholderDistance(Label control)
        {
            var distance = 0.0;
            if (Device.RuntimePlatform == Device.iOS)
            {
                distance = 0.0;
            }
            else
            {
                distance = 0.0;
            }

            distance = control.Height + distance;
            return distance;
        }

        async void ClosePage(System.Object sender, System.EventArgs e)
        {
            // Pops this page off the navigation stack, returning to the previous page without
            // submitting anything.
            await Navigation.PopAsync();
        }
    }
}
