/*
 * Drives a two-step registration form: a basic step with username, first and last name, email,
 * phone and birth date, then a second step with password and confirmation. Focus handlers float a
 * field's placeholder label upward by the label's height, and unfocus handlers drop it back when
 * the field is empty or recolor the label and frame to show the check result. NextBasic re-runs
 * the basic checks and swaps to the second layout only when all pass, and BackBasic swaps back.
 * The birth date arrives as text from a DateSelector popup through a MessagingCenter subscription
 * made in the constructor.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using ZenteTo.Services;
using ZenteTo.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenteTo.Views.Templates;
using ZenteTo.Utils;
using Rg.Plugins.Popup.Pages;

namespace ZenteTo.Views.Account
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RegistrationPage : ContentPage
	{
		ApiServices _apiServices = new ApiServices();
		public string privacyUrl = App.PrivacyPolicyURL;
		public string termsUrl = App.TermsOfUseURL;
		public string regLink = App.RegistrationVideoLink;

		public RegistrationPage()
		{
			NavigationPage.SetHasNavigationBar(this, false);
			InitializeComponent();
			// The subscription is made once here, so every date picked in the popup reaches
			// lblDateOfBirth while this page exists.
			setDOBmsg();
		}

		protected override async void OnAppearing() { //for taskbar color changes
			// Set StatusBar
			DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor((Color)Application.Current.Resources["PrimaryDarkColor"]);
			base.OnAppearing();
		}

		private void ToggleShowPassword(System.Object sender, System.EventArgs e)
		{
			// IsPassword true means the text is masked, so unmasking shows the eye_show icon and
			// re-masking shows eye_cancel.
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

		private void ToggleShowConfirmPassword(System.Object sender, System.EventArgs e)
		{
			// Same toggle as the password entry, applied to the confirmation entry and its own
			// icon.
			if (ConfirmPassword.IsPassword)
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

		/// <summary>
		/// Returns the sentinel "ok" rather than a bool so a failure carries the message that
		/// callers put into the placeholder label. For example, ("First Name", "Al") gives "*First
		/// Name is too short", null and "" both give the required message, and any text of 3 or
		/// more characters passes.
		/// </summary>
		public string ValidateField(string fieldName, string text) {
			if (string.IsNullOrEmpty(text))
			{
				return "*" + fieldName + " is required";
			}
			else if (text.Length < 3)
			{
				return "*" + fieldName + " is too short";
			}
			return "ok";
		}

        /// <summary>
        /// The distance is the label's rendered height plus a per-platform offset, and both offsets
        /// are 0. A label 20 units tall therefore moves up by 20 units.
        /// </summary>
        private double GetPlaceholderDistance(Label control)
        {
            double placeholder_distance;
            if (Device.RuntimePlatform == "iOS")
            {
                placeholder_distance = 0;
            }
            else
            {
                placeholder_distance = 0;
            }

            placeholder_distance = control.Height + placeholder_distance;
            return placeholder_distance;
        }

        private async void RouteToPrivacyPolicy(System.Object sender, System.EventArgs e)
        {
            // Browser.OpenAsync can throw when the URL cannot be opened, and this catch turns any
            // failure into an alert so the exception does not go unhandled in an async void
            // handler.
            try
            {
                // Open url in default browser
                await Browser.OpenAsync(privacyUrl, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception ex)
            {
                _ = ex;
                // An unexpected error occured. No browser may be installed on the device.
                await DisplayAlert("", "An unexpected error occured. No browser may be installed on the device.", "Ok");
            }
        }

        private async void RouteToTerms(System.Object sender, System.EventArgs e)
        {
            // Same handling as the privacy link, using termsUrl.
            try
            {
                // Open url in default browser
                await Browser.OpenAsync(termsUrl, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception ex)
            {
                _ = ex;
                // An unexpected error occured. No browser may be installed on the device.
                await DisplayAlert("", "An unexpected error occured. No browser may be installed on the device.", "Ok");
            }
        }

        private void RouteToLogin(object sender, EventArgs e)
		{
			// Replacing MainPage with a new NavigationPage drops this page instead of pushing onto
			// it, so back navigation cannot return to the form.
			Application.Current.MainPage = new NavigationPage(new LoginPage());
		}

		private void BackBasic(System.Object sender, System.EventArgs e)
		{
			// Reverses the layout swap in NextBasic. Only visibility changes, so the values
			// already typed stay in their entries.
			AdditionalInfoLayout.IsVisible = false;
			basicLayout.IsVisible = true;
			Title.Text = "Create an account.";
		}

		private async void setDOBmsg()
		{
			// The "bd" message from DateSelector carries the chosen date as text. The handler
			// writes it into lblDateOfBirth and then applies the same float-or-red logic that the
			// text fields use.
			MessagingCenter.Subscribe<DateSelector, string>(this, "bd", async (DateSelector sender, string arg) =>
			{
				lblDateOfBirth.Text = arg;

				if (!string.IsNullOrEmpty(lblDateOfBirth.Text))
				{
					BirthDatePlaceholderLabel.TextColor = Color.Gray;
					BirthDateFrame.BackgroundColor = Color.White;
					Label control = BirthDatePlaceholderLabel;
					double placeholderDistance = GetPlaceholderDistance(control);
					await control.TranslateTo(0, -placeholderDistance, 250);
				}
				else
				{
					// An empty argument sends the placeholder back to rest and marks the frame
					// red.
					await BirthDatePlaceholderLabel.TranslateTo(0, 0, 250);
					BirthDatePlaceholderLabel.TextColor = Color.DarkRed;
					BirthDateFrame.BackgroundColor = Color.FromHex("FFCCCB");
				}
			});
		}

		private void SelectBirthDate(System.Object sender, System.EventArgs e)
		{
			// The push is not awaited and no result is read here, because the chosen date comes
			// back through the "bd" subscription.
			PopupNavigation.PushAsync(new DateSelector());
		}

		//BASIC FUNCTIONS
		private async void UserNameTextBox_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
		{
			// Focusing only resets the color to gray. Any error text left by an earlier unfocus
			// stays until the next unfocus rewrites it.
			UserNamePlaceholderLabel.TextColor = Color.Gray;
			Label control = UserNamePlaceholderLabel;
			double placeholderDistance = GetPlaceholderDistance(control);
			await control.TranslateTo(0, -placeholderDistance, 250);
		}

		private async void UserNameTextBox_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
		{
			// An empty field drops the placeholder back and shows the required message in red. For
			// a non-empty field, ValidateField can only fail on 1 or 2 characters, and on success
			// the text color stays gray from the focus handler.
			if (string.IsNullOrEmpty(UserName.Text))
			{
				await UserNamePlaceholderLabel.TranslateTo(0, 0, 250);
				UserNamePlaceholderLabel.Text = "*Username is required.";
				UserNameFrame.BackgroundColor = Color.FromHex("FFCCCB");
				UserNamePlaceholderLabel.TextColor = Color.DarkRed;
			}
			else
			{
				string msg = ValidateField("Username", UserName.Text);
				if (msg== "ok")
				{
					UserNamePlaceholderLabel.Text = "Username";
					UserNameFrame.BackgroundColor = Color.White;
				}
				else
				{
					UserNamePlaceholderLabel.Text = msg;
					UserNameFrame.BackgroundColor = Color.FromHex("FFCCCB");
					UserNamePlaceholderLabel.TextColor = Color.DarkRed;
				}
			}
		}

		private async void FirstNameTextBox_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
		{
			FirstNamePlaceholderLabel.TextColor = Color.Gray;
			Label control = FirstNamePlaceholderLabel;
			double placeholderDistance = GetPlaceholderDistance(control);
			await control.TranslateTo(0, -placeholderDistance, 250);
		}

		private async void FirstNameTextBox_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
		{
			// Same pattern as the username check, with the messages built for "First Name".
			if (string.IsNullOrEmpty(FirstName.Text))
			{
				await FirstNamePlaceholderLabel.TranslateTo(0, 0, 250);
				FirstNamePlaceholderLabel.Text = "*First Name is required.";
				FirstNameFrame.BackgroundColor = Color.FromHex("FFCCCB");
				FirstNamePlaceholderLabel.TextColor = Color.DarkRed;
			}
			else
			{
				string msg = ValidateField("First Name", FirstName.Text);
				if (msg == "ok")
				{
					FirstNamePlaceholderLabel.Text = "First Name";
					FirstNameFrame.BackgroundColor = Color.White;
				}
				else
				{
					FirstNamePlaceholderLabel.Text = msg;
					FirstNameFrame.BackgroundColor = Color.FromHex("FFCCCB");
					FirstNamePlaceholderLabel.TextColor = Color.DarkRed;
				}
			}
		}

		private async void LastNameTextBox_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
		{
			LastNamePlaceholderLabel.TextColor = Color.Gray;
			Label control = LastNamePlaceholderLabel;
			double placeholderDistance = GetPlaceholderDistance(control);
			await control.TranslateTo(0, -placeholderDistance, 250);
		}

		private async void LastNameTextBox_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
		{
			// Same pattern as the username check, with the messages built for "Last Name".
			if (string.IsNullOrEmpty(LastName.Text))
			{
				await LastNamePlaceholderLabel.TranslateTo(0, 0, 250);
				LastNamePlaceholderLabel.Text = "*Last Name is required.";
				LastNameFrame.BackgroundColor = Color.FromHex("FFCCCB");
				LastNamePlaceholderLabel.TextColor = Color.DarkRed;
			}
			else
			{
				string msg = ValidateField("Last Name", LastName.Text);
				if (msg == "ok")
				{
					LastNamePlaceholderLabel.Text = "Last Name";
					LastNameFrame.BackgroundColor = Color.White;
				}
				else
				{
					LastNamePlaceholderLabel.Text = msg;
					LastNameFrame.BackgroundColor = Color.FromHex("FFCCCB");
					LastNamePlaceholderLabel.TextColor = Color.DarkRed;
				}
			}
		}

		private async void EmailTextBox_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
		{
			EmailPlaceholderLabel.TextColor = Color.Gray;
			Label control = EmailPlaceholderLabel;
			double placeholderDistance = GetPlaceholderDistance(control);
			await control.TranslateTo(0, -placeholderDistance, 250);
		}

		private async void EmailTextBox_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
		{
			// Email is optional, so unfocusing an empty field only drops the placeholder back and
			// no error coloring is applied.
			if (string.IsNullOrEmpty(Email.Text))
			{
				await EmailPlaceholderLabel.TranslateTo(0, 0, 250);
			}
		}

		private async void PhoneNumberTextBox_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
		{
			string phoneNumber = PhoneNumber.Text;
			// A phone number is accepted only when it has 8 or more characters and every one is a
			// digit. For example, "0612345678" passes, while a leading "+" or an inner space
			// fails.
			if(string.IsNullOrEmpty(phoneNumber) || phoneNumber.Length < 8 || !phoneNumber.All(char.IsDigit))
			{
				PhoneNumberFrame.BackgroundColor = Color.FromHex("FFCCCB");
			}
            else
            {
				PhoneNumberFrame.BackgroundColor = Color.White;
			}
		}

		//ADDITIONAL INFO FUNCTIONS
		private async void PasswordTextBox_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
		{
			PasswordPlaceholderLabel.TextColor = Color.Gray;
			Label control = PasswordPlaceholderLabel;
			double placeholderDistance = GetPlaceholderDistance(control);
			await control.TranslateTo(0, -placeholderDistance, 250);
		}

		private async void PasswordTextBox_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
		{
			// An empty password drops the placeholder back and shows red without changing the
			// label text.
			if (string.IsNullOrEmpty(Password.Text))
			{
				await PasswordPlaceholderLabel.TranslateTo(0, 0, 250);
				PasswordFrame.BackgroundColor = Color.FromHex("FFCCCB");
				PasswordPlaceholderLabel.TextColor = Color.DarkRed;
			}
			else
			{
				// The frame and label are set red first, and only the final branch restores white
				// and gray, so every rejection path stays red. "abc12" is too short, "123456" and
				// "abcdef" are rejected as single-kind, and "abc123" is accepted.
				PasswordFrame.BackgroundColor = Color.FromHex("FFCCCB");
				PasswordPlaceholderLabel.TextColor = Color.DarkRed;
				if (Password.Text.Length < 6) {
					PasswordPlaceholderLabel.Text = "Password too short";
				}
				else if (Password.Text.All(char.IsDigit)){
					PasswordPlaceholderLabel.Text = "Password must be a combination of letter and digits.";
				} else if (Password.Text.All(char.IsLetter)) {
					PasswordPlaceholderLabel.Text = "Password must be a combination of letter and digits.";
				}
                else {
					PasswordPlaceholderLabel.Text = "Password";
					PasswordPlaceholderLabel.TextColor = Color.Gray;
					PasswordFrame.BackgroundColor = Color.White;
				}
			}
		}

		private async void ConfirmPasswordTextBox_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
		{
			ConfirmPasswordPlaceholderLabel.TextColor = Color.Gray;
			Label control = ConfirmPasswordPlaceholderLabel;
			double placeholderDistance = GetPlaceholderDistance(control);
			await control.TranslateTo(0, -placeholderDistance, 250);
		}

		private async void ConfirmPasswordTextBox_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
		{
			if (string.IsNullOrEmpty(ConfirmPassword.Text))
			{
				await ConfirmPasswordPlaceholderLabel.TranslateTo(0, 0, 250);
				ConfimPasswordFrame.BackgroundColor = Color.FromHex("FFCCCB");
				ConfirmPasswordPlaceholderLabel.TextColor = Color.DarkRed;
			}
			else
			{
				// Password.Text is read at the moment this entry loses focus. Editing Password
				// afterwards does not re-run this comparison.
				if (Password.Text != ConfirmPassword.Text && !string.IsNullOrEmpty(ConfirmPassword.Text)){
					ConfirmPasswordPlaceholderLabel.Text = "Password doesn't match";
					ConfimPasswordFrame.BackgroundColor = Color.FromHex("FFCCCB");
					ConfirmPasswordPlaceholderLabel.TextColor = Color.DarkRed;
				}
				else {
					ConfirmPasswordPlaceholderLabel.Text = "Repeat Password";
					ConfimPasswordFrame.BackgroundColor = Color.White;
					ConfirmPasswordPlaceholderLabel.TextColor = Color.Gray;
				}
			}
		}


		/// <summary>
		/// Each field is checked in turn without stopping at the first failure, so one tap
		/// highlights every invalid field. Email, birth date and both password fields are not
		/// checked here.
		/// </summary>
		private void NextBasic(System.Object sender, System.EventArgs e)
		{
			bool validUserName = false;
			string msg = ValidateField("Username", UserName.Text);
			if (msg == "ok")
			{
				UserNamePlaceholderLabel.Text = "Username";
				UserNameFrame.BackgroundColor = Color.White;
				validUserName = true;
			}
			else
			{
				UserNamePlaceholderLabel.Text = msg;
				UserNameFrame.BackgroundColor = Color.FromHex("FFCCCB");
				UserNamePlaceholderLabel.TextColor = Color.DarkRed;
			}

			//FIRST
			bool validFirstName = false;
			msg = ValidateField("First Name", FirstName.Text);
			if (msg == "ok")
			{
				FirstNamePlaceholderLabel.Text = "First Name";
				FirstNameFrame.BackgroundColor = Color.White;
				validFirstName = true;
			}
			else
			{
				FirstNamePlaceholderLabel.Text = msg;
				FirstNameFrame.BackgroundColor = Color.FromHex("FFCCCB");
				FirstNamePlaceholderLabel.TextColor = Color.DarkRed;
			}

			//LAST
			bool validLastName = false;
			msg = ValidateField("Last Name", LastName.Text);
			if (msg == "ok")
			{
				LastNamePlaceholderLabel.Text = "Last Name";
				LastNameFrame.BackgroundColor = Color.White;
				validLastName = true;
			}
			else
			{
				LastNamePlaceholderLabel.Text = msg;
				LastNameFrame.BackgroundColor = Color.FromHex("FFCCCB");
				LastNamePlaceholderLabel.TextColor = Color.DarkRed;
			}

			//Email is optional - no validation

			//PhoneNumber
			bool validPhoneNumber = false;
			// Digits only and length 8 or more, the same rule as the unfocus check above.
			if (!string.IsNullOrEmpty(PhoneNumber.Text) && PhoneNumber.Text.Length >= 8 && PhoneNumber.Text.All(char.IsDigit))
            {
				PhoneNumberFrame.BackgroundColor = Color.White;
				validPhoneNumber = true;
			}
			else
            {
				PhoneNumberFrame.BackgroundColor = Color.FromHex("FFCCCB");
			}


			// The layout swaps only when all four flags are true. Otherwise the user stays on the
			// basic step with the failing frames shown red.
			if (validUserName && validFirstName && validLastName && validPhoneNumber)  {
				basicLayout.IsVisible = false;
				AdditionalInfoLayout.IsVisible = true;
				Title.Text = "Finish Setting up Your Account";
			}

		}



	}
}
