/*
 * Finishes the registration form and handles its back and tutorial-link buttons.
 * FinishRegistration checks the birth date, gender, password and password confirmation in turn,
 * marking each failing field in light red. Only when all four pass does it build a
 * RegistrationModel from the form and the bound view model and send it to the registration check.
 * An "ok" reply leads to an SMS verification request and then the phone confirmation page. A
 * waiting popup covers the server calls and is closed on every reply.
 */
using Rg.Plugins.Popup.Services;
using ZenteTo.Models;
using ZenteTo.Services;
using ZenteTo.ViewModels;
using ZenteTo.Views.Templates;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Account
{
    public partial class RegistrationPage : ContentPage
    {
        async void FinishRegistration(System.Object sender, System.EventArgs e)
        {
            // Every check runs even after an earlier one fails, so all faulty fields are
            // highlighted in one tap rather than one per tap.
            bool validBirthDate = false;

            //validation code date of birth
            if (!string.IsNullOrEmpty(lblDateOfBirth.Text))
            {
                validBirthDate = true;
            }
            else
            {
                // The label is moved back to its resting position over 250 ms before it turns red.
                await BirthDatePlaceholderLabel.TranslateTo(0, 0, 250);
                this.BirthDatePlaceholderLabel.TextColor = Color.DarkRed;
                BirthDateFrame.BackgroundColor = Color.FromHex("FFCCCB");
            }

            bool validGender = false;
            //validation code for gender
            if (GenderPicker.SelectedIndex == -1)
            {
                GenderFrame.BackgroundColor = Color.FromHex("FFCCCB");
            }
            else
            {
                GenderFrame.BackgroundColor = Color.White;
                validGender = true;
            }

            bool validPass = false;
            //validate password
            PasswordFrame.BackgroundColor = Color.FromHex("FFCCCB");
            this.PasswordPlaceholderLabel.TextColor = Color.DarkRed;
            // The checks go in this order, and the first match sets the message: empty, shorter
            // than 6, all digits, all letters. "12345" is too short, "123456" is all digits and
            // "abcdef" is all letters. "abc123" passes, and so does "abcde!", because it is
            // neither all digits nor all letters.
            if (string.IsNullOrEmpty(Password.Text))
            {
                this.PasswordPlaceholderLabel.Text = "*Password is required";
            }else if (Password.Text.Length < 6)
            {
                this.PasswordPlaceholderLabel.Text = "Password too short";
            }
            else if (Password.Text.All(char.IsDigit))
            {
                this.PasswordPlaceholderLabel.Text = "Password must be a combination of letter and digits.";
            }
            else if (Password.Text.All(char.IsLetter))
            {
                this.PasswordPlaceholderLabel.Text = "Password must be a combination of letter and digits.";
            }
            else
            {
                this.PasswordPlaceholderLabel.Text = "Password";
                PasswordFrame.BackgroundColor = Color.White;
                this.PasswordPlaceholderLabel.TextColor = Color.Gray;
                validPass = true;
            }

            bool confirmPass = false;
            //confirm password code
            if (string.IsNullOrEmpty(ConfirmPassword.Text))
            {
                ConfimPasswordFrame.BackgroundColor = Color.FromHex("FFCCCB");
                this.ConfirmPasswordPlaceholderLabel.TextColor = Color.DarkRed;
            }
            else if (Password.Text != ConfirmPassword.Text)
            {
                this.ConfirmPasswordPlaceholderLabel.Text = "Password doesn't match";
                ConfimPasswordFrame.BackgroundColor = Color.FromHex("FFCCCB");
                this.ConfirmPasswordPlaceholderLabel.TextColor = Color.DarkRed;
            }
            else
            {
                this.ConfirmPasswordPlaceholderLabel.Text = "Repeat Password";
                ConfimPasswordFrame.BackgroundColor = Color.White;
                this.ConfirmPasswordPlaceholderLabel.TextColor = Color.Gray;
                confirmPass = true;
            }


            // If any flag is false, nothing more happens; the highlights above are the only
            // feedback.
            if (validBirthDate && validGender && validPass && confirmPass)
            {
                // Each reply branch below closes this popup with PopAllAsync inside an empty
                // catch, so a failed close still lets the alert or navigation run.
                await PopupNavigation.Instance.PushAsync(new WaitingPopup("Please Wait ..."), true);

                // The explicit cast throws InvalidCastException if the page is bound to a
                // different type.
                var vm = (RegistrationViewModel)BindingContext;

                string country = vm.SelectedCountry.CountryName;

                // TrimStart removes every leading zero, not just one, so "0077" becomes "77".
                var numberWithoutZero = PhoneNumber.Text.TrimStart('0');

                // The country code and the local number without its leading zero are joined with a
                // hyphen, for example "44" and "07700900123" give "44-7700900123". The same string is
                // sent for the SMS check, so both calls see the same number.
                string phoneNumber = CountryCode.Text + "-" + numberWithoutZero;

                // DateTime.Parse reads the label text with the current culture and throws if the
                // text is not a date in that format.
                var registrationmodel = new RegistrationModel
                {
                    UserName = UserName.Text,
                    FirstName = FirstName.Text,
                    LastName = LastName.Text,
                    Country = country,
                    PhoneNumber = phoneNumber,
                    Gender = GenderPicker.SelectedItem?.ToString(),
                    DateOfBirth = DateTime.Parse(lblDateOfBirth.Text),
                    Password = Password.Text,
                    Email = Email.Text
                };

                // The reply is a status string. "ok", "takenusername" and "takenphone" each have
                // their own branch; any other value, including null, ends in a generic failure
                // alert.
                var response = await _apiServices.RegistrationCheck(registrationmodel);

                if (response != null)
                {
                    if (response == "ok")
                    {

                        // method that sends a sms to the user to verify phone number
                        bool phoneverifyrequest = await _apiServices.PhoneVerificationRequest(phoneNumber);
                        // The popup is closed only after the SMS request returns. If that request
                        // reports false, the page stays as it is with no alert.
                        try
                        {
                            await PopupNavigation.Instance.PopAllAsync(true);
                        }
                        catch { }

                        if (phoneverifyrequest == true)
                        {
                            // The registration data passes to the confirmation page with false as
                            // its second argument.
                            await Navigation.PushAsync(new PhoneConfirmationPage(registrationmodel, false));
                        }

                    }
                    else if (response == "takenusername")
                    {
                        try
                        {
                            await PopupNavigation.Instance.PopAllAsync(true);
                        }
                        catch { }
                        //usernametaken
                        await DisplayAlert("", "Username is already taken. please choose another.", "Ok");
                    }
                    else if (response == "takenphone")
                    {
                        try
                        {
                            await PopupNavigation.Instance.PopAllAsync(true);
                        }
                        catch { }
                        //phone number exist
                        await DisplayAlert("", "Phone number provided is already registered.", "Ok");

                    }
                    else
                    {
                        try
                        {
                            await PopupNavigation.Instance.PopAllAsync(true);
                        }
                        catch { }
                        // This message differs slightly from the null-reply alert below, so the
                        // two cases can be told apart.
                        await DisplayAlert("Registration Failed", "Registration Failed Please Try again", "OK");
                    }
                }
                else
                {
                    try
                    {
                        await PopupNavigation.Instance.PopAllAsync(true);
                    }
                    catch { }

                    await DisplayAlert("Registration Failed", "Registration Failed Try again", "OK");
                }
            }
        }

        async void BackButton(System.Object sender, System.EventArgs e)
        {
            // Removes this page from the navigation stack and returns to the previous one.
            await Navigation.PopAsync();
        }

        async void OpenTutorialLink(System.Object sender, System.EventArgs e)
        {
            try
            {
               
                // Opens regLink in the platform's preferred browser mode.
                await Browser.OpenAsync(regLink, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception)
            {
                // Any exception from Browser.OpenAsync is caught here and reported with one
                // generic message.
                await DisplayAlert("", "An unexpected error occured. No browser may be installed on the device.", "Ok");
            }
        }
    }
}
