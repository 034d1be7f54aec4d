/*
 * Code-behind for a Xamarin.Forms page where a signed-in user changes their password through three
 * entries: old, new and confirm. Each entry has a placeholder label that slides up by its own
 * height on focus. On unfocus the entry is checked, and its frame and label turn red with a
 * message or return to white and gray. The submit handler reruns the new-password rules and the
 * match check, and only if both pass does it show a waiting popup and send the old and new
 * password with the stored user id through ApiServices. It then closes popups and reports the
 * outcome, and success replaces the app's main page.
 */
using Newtonsoft.Json;
using ZenteTo.Models;
using ZenteTo.Services;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordPage : ContentPage
    {
        /// <summary>
        /// Single service instance for the page's lifetime, used only by the submit handler.
        /// </summary>
        ApiServices _apiServices = new ApiServices();
        public ChangePasswordPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Submit handler; being async void nothing awaits it, so the outer catch is where any
        /// failure ends up, including secure-storage reads, null entry text and network errors, and
        /// each is reported with the same failure alert.
        /// </summary>
        async void ChangePassword(object sender, EventArgs e)
        {
            try
            {
                // Read before validation and passed unchanged to the API call; whatever
                // SecureStorage returns for a missing key is sent as-is.
                var userId = await SecureStorage.GetAsync("UserId");

                var oldPassword = OldPassword.Text;
                var newPassword = NewPassword.Text;
                bool validPassword = false;


                // Empty new password: the label drops back into the entry, the frame turns red,
                // and validPassword stays false.
                if (string.IsNullOrEmpty(NewPassword.Text) == true)
                {
                    await NewPasswordPlaceholderLabel.TranslateTo(0, 0);
                    NewPasswordFrame.BackgroundColor = Color.FromHex("FFCCCB");
                    NewPasswordPlaceholderLabel.TextColor = Color.DarkRed;
                }
                else
                {
                    // Red styling is applied first and only the final else restores gray and
                    // white, so every failed rule keeps the red look and only swaps the message.
                    NewPasswordFrame.BackgroundColor = Color.FromHex("FFCCCB");
                    NewPasswordPlaceholderLabel.TextColor = Color.DarkRed;

                    // Rules in order: at least 6 characters, not all digits, not all letters;
                    // "abc123" passes, "12345678" fails as all digits, and "abc!!!" passes because
                    // '!' is neither. NewPasswordTextBox_Unfocused repeats these rules and must
                    // stay in step.
                    if (NewPassword.Text.Length < 6)
                    {
                        NewPasswordPlaceholderLabel.Text = "Password too short";
                    }
                    else if (NewPassword.Text.All(char.IsDigit))
                    {
                        NewPasswordPlaceholderLabel.Text = "Password must be a combination of letter and digits.";
                    }
                    else if (NewPassword.Text.All(char.IsLetter))
                    {
                        NewPasswordPlaceholderLabel.Text = "Password must be a combination of letter and digits.";
                    }
                    else
                    {
                        NewPasswordPlaceholderLabel.Text = "New Password";
                        NewPasswordPlaceholderLabel.TextColor = Color.Gray;
                        NewPasswordFrame.BackgroundColor = Color.White;
                        validPassword = true;
                    }

                }


                //VALIDATE CONFIRM PASSWORD
                if (newPassword != ConfirmNewPassword.Text)
                {
                    ConfirmNewPasswordPlaceholderLabel.Text = "Password doesn't match";
                    ConfirmNewPasswordFrame.BackgroundColor = Color.FromHex("FFCCCB");
                    ConfirmNewPasswordPlaceholderLabel.TextColor = Color.DarkRed;

                    validPassword = false;
                }


                if (validPassword == true)
                {

                    // Pushed without animation before the network call; both the normal path and
                    // the outer catch pop all popups so it does not stay on screen.
                    await PopupNavigation.Instance.PushAsync(new Templates.WaitingPopup("Please wait ..."), false);

                    ChangePassword changePasswordRequest = new ChangePassword
                    {
                        CurrentPassword = oldPassword,
                        NewPassword = newPassword,
                    };

                    // A false result shows the failure alert below, while an exception skips to
                    // the outer catch.
                    var passwordChanged = await _apiServices.ChangePassword(userId, changePasswordRequest);
                    try
                    {
                        // Any error while dismissing the popup is swallowed so the result alert is
                        // still shown.
                        await PopupNavigation.PopAllAsync(true);
                    }
                    catch
                    {
                        //do nothing
                    }


                    if (passwordChanged == true)
                    {
                        await DisplayAlert("Password Changed", "Your Password is changed Succcessfully!", "OK");
                        // Replacing MainPage discards the whole navigation stack, this page
                        // included, instead of popping back.
                        Application.Current.MainPage = new AppShell();
                    }
                    else
                    {
                        await DisplayAlert("Passwod Change Failed", "Changing Password failed. Please try again.", "OK");
                    }
                }


            }
            catch
            {
                // The exception may have come before or after the popup was pushed, so a failed
                // pop is ignored here too.
                try
                {
                    await PopupNavigation.PopAllAsync(true);
                }
                catch { }
                await DisplayAlert("Passwod Change Failed", "Changing Password failed. Please try again.", "OK");
            }

        }
        /// <summary>
        /// Close handler; pops this page off the navigation stack it was pushed onto.
        /// </summary>
        async void ClosePage(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }


        /// <summary>
        /// Both platform branches add 0, so the result is just the label's current height; a label
        /// 20 units tall is moved up by 20.
        /// </summary>
        double GetPlaceholderDistance(Label control)
        {
            double distance = 0;

            if (Device.RuntimePlatform == "iOS")
            {
                distance = 0;
            }
            else
            {
                distance = 0;
            }

            distance = control.Height + distance;

            return distance;
        }
        /// <summary>
        /// Focus sets the label back to gray and animates it upward; any message text set by
        /// earlier validation is left in place.
        /// </summary>
        private async void OldPasswordTextBox_Focused(object sender, FocusEventArgs e)
        {
            OldPasswordPlaceholderLabel.TextColor = Color.Gray;
            Label placeholderLabel = OldPasswordPlaceholderLabel;
            double distance = GetPlaceholderDistance(placeholderLabel);

            await placeholderLabel.TranslateTo(0, -distance);
        }

        /// <summary>
        /// The old password is only checked for being empty, with no length or content rules, and a
        /// non-empty value restores the default label text.
        /// </summary>
        private async void OldPasswordTextBox_Unfocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(OldPassword.Text) == true)
            {
                await OldPasswordPlaceholderLabel.TranslateTo(0, 0);
                OldPasswordFrame.BackgroundColor = Color.FromHex("FFCCCB");
                OldPasswordPlaceholderLabel.TextColor = Color.DarkRed;

            }
            else
            {
                OldPasswordPlaceholderLabel.Text = "Old Password";
                OldPasswordPlaceholderLabel.TextColor = Color.Gray;
                OldPasswordFrame.BackgroundColor = Color.White;
            }
        }



        /// <summary>
        /// Same lift-on-focus behaviour as the old-password entry.
        /// </summary>
        private async void NewPasswordTextBox_Focused(object sender, FocusEventArgs e)
        {
            NewPasswordPlaceholderLabel.TextColor = Color.Gray;
            Label placeholderLabel = NewPasswordPlaceholderLabel;
            double distance = GetPlaceholderDistance(placeholderLabel);

            await placeholderLabel.TranslateTo(0, -distance);
        }

        /// <summary>
        /// Mirrors the new-password rules in ChangePassword but only styles the field; it does not
        /// affect whether the form can be submitted.
        /// </summary>
        private async void NewPasswordTextBox_Unfocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(NewPassword.Text) == true)
            {
                await NewPasswordPlaceholderLabel.TranslateTo(0, 0);
                NewPasswordFrame.BackgroundColor = Color.FromHex("FFCCCB");
                NewPasswordPlaceholderLabel.TextColor = Color.DarkRed;
            }
            else
            {
                NewPasswordFrame.BackgroundColor = Color.FromHex("FFCCCB");
                NewPasswordPlaceholderLabel.TextColor = Color.DarkRed;

                if (NewPassword.Text.Length < 6)
                {
                    NewPasswordPlaceholderLabel.Text = "Password too short";
                }
                else if (NewPassword.Text.All(char.IsDigit))
                {
                    NewPasswordPlaceholderLabel.Text = "Password must be a combination of letter and digits.";
                }
                else if (NewPassword.Text.All(char.IsLetter))
                {
                    NewPasswordPlaceholderLabel.Text = "Password must be a combination of letter and digits.";
                }
                else
                {
                    NewPasswordPlaceholderLabel.Text = "New Password";
                    NewPasswordPlaceholderLabel.TextColor = Color.Gray;
                    NewPasswordFrame.BackgroundColor = Color.White;
                }

            }
        }



        /// <summary>
        /// Same lift-on-focus behaviour as the other entries.
        /// </summary>
        private async void ConfirmNewPasswordTextBox_Focused(object sender, FocusEventArgs e)
        {
            ConfirmNewPasswordPlaceholderLabel.TextColor = Color.Gray;
            Label placeholderLabel = ConfirmNewPasswordPlaceholderLabel;
            double distance = GetPlaceholderDistance(placeholderLabel);

            await placeholderLabel.TranslateTo(0, -distance);
        }

        /// <summary>
        /// Compares against the new entry's current text with an ordinal string comparison, so
        /// editing the new password afterwards is not reflected here until this entry loses focus
        /// again.
        /// </summary>
        private async void ConfirmNewPasswordTextBox_Unfocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(ConfirmNewPassword.Text) == true)
            {
                await ConfirmNewPasswordPlaceholderLabel.TranslateTo(0, 0);
                ConfirmNewPasswordFrame.BackgroundColor = Color.FromHex("FFCCCB");
                ConfirmNewPasswordPlaceholderLabel.TextColor = Color.DarkRed;

            }
            else if (NewPassword.Text != ConfirmNewPassword.Text && ConfirmNewPassword.Text != "")
            {
                ConfirmNewPasswordPlaceholderLabel.Text = "Password doesn't match";
                ConfirmNewPasswordFrame.BackgroundColor = Color.FromHex("FFCCCB");
                ConfirmNewPasswordPlaceholderLabel.TextColor = Color.DarkRed;
            }
            else
            {
                // Matching text restores the default label and white frame; this is the only place
                // the confirm field's error look is cleared.
                ConfirmNewPasswordPlaceholderLabel.Text = "Confirm Password";
                ConfirmNewPasswordFrame.BackgroundColor = Color.White;
                ConfirmNewPasswordPlaceholderLabel.TextColor = Color.Gray;
            }
        }


        /// <summary>
        /// Flips masking on the old-password entry; the icon shows eye_show while the text is
        /// visible and eye_cancel while it is masked. The starting icon comes from the XAML.
        /// </summary>
        private void ToggleShowOldPassword(object sender, EventArgs e)
        {

            if (OldPassword.IsPassword == true)
            {
                OldPassword.IsPassword = false;
                IBshowOldPassword.Source = "eye_show.png";
            }
            else
            {
                OldPassword.IsPassword = true;
                IBshowOldPassword.Source = "eye_cancel.png";
            }
        }

        /// <summary>
        /// Same toggle for the new-password entry.
        /// </summary>
        private void ToggleShowNewPassword(object sender, EventArgs e)
        {
            if (NewPassword.IsPassword == true)
            {
                NewPassword.IsPassword = false;
                IBshowNewPassword.Source = "eye_show.png";
            }
            else
            {
                NewPassword.IsPassword = true;
                IBshowNewPassword.Source = "eye_cancel.png";
            }
        }

        /// <summary>
        /// Same toggle for the confirm entry.
        /// </summary>
        private void ToggleShowConfirmNewPassword(object sender, EventArgs e)
        {
            if (ConfirmNewPassword.IsPassword == true)
            {
                ConfirmNewPassword.IsPassword = false;
                IBshowConfirmNewPassword.Source = "eye_show.png";
            }
            else
            {
                ConfirmNewPassword.IsPassword = true;
                IBshowConfirmNewPassword.Source = "eye_cancel.png";
            }
        }
    }
}
