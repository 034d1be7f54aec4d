/*
 * Runs the second step of a phone-based password reset. It shows the number the code went to and
 * collects a code typed across four single-character boxes. The code is sent to the API with the
 * user id and phone number from the shared PhoneVerify object. On "ok" the code is stored in that
 * object, which is passed to the next page; other results show alerts. A countdown hides the
 * resend button until it reaches zero, and a successful resend restarts the countdown.
 */
using System;
using ZenteTo.Models;
using ZenteTo.Services;
using ZenteTo.Views.Templates;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Account
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ForgetPagePhoneVerificationPage : ContentPage
	{
		PhoneVerify phoneVerify;
		ApiServices _apiServices = new ApiServices();
		/// <summary>
		/// Starts a 0:30 countdown, so resending is only offered after thirty seconds.
		/// </summary>
		public ForgetPagePhoneVerificationPage(PhoneVerify _phoneVerify)
		{
			InitializeComponent();
			phoneVerify = _phoneVerify;
			setupFields();
			lblTryAgain.IsVisible = true;
			lblTimer.IsVisible = true;
			StartTimer(0, 30);
		}

        public async void setupFields()
        {

			lblVerification.Text = $"Please type the password reset code sent to {phoneVerify.PhoneNumber}";
        }

        async void ClosePage(System.Object sender, System.EventArgs e)
		{
			await Navigation.PopAsync();
		}

		private async void VerifyCode(object sender, EventArgs e)
		{

			try
			{
				await PopupNavigation.Instance.PushAsync(new WaitingPopup($"Please Wait ..."), false);

				// Boxes are joined in order, and a null box adds nothing, so a shorter string is
				// sent unchanged.
				string code = box1.Text + box2.Text + box3.Text + box4.Text;

				string result = await _apiServices.VerifyResetCode(phoneVerify.UserId,phoneVerify.PhoneNumber, code);

				// The waiting popup is closed before the result is handled, so alerts and the next
				// page are not shown beneath it; a failure to close it is ignored.
				try
				{
					await PopupNavigation.PopAllAsync(true);
				}
				catch { }

				// Only these three lowercase strings are recognised; any other value, null
				// included, falls to the generic failure alert.
				switch (result)
				{
					case "ok":
						phoneVerify.Code = code;
						await Navigation.PushAsync(new SetNewPasswordPage(phoneVerify));
						break;
					case "expired":
						await DisplayAlert("", "Code is expired. Resend code and try again.", "Ok");
						break;
					case "invalid":
						await DisplayAlert("", "Invalid Code. Please try again.", "Ok");
						break;
					default:
						await DisplayAlert("Failed", "Password Reset failed. Please try again.", "OK");
						break;
				}

			}
			catch
			{
				// Reached when the popup, the API call or navigation throws.
				try
				{
					await PopupNavigation.PopAllAsync(true);
				}
				catch { }
				await DisplayAlert("Failed", "Password Reset failed. Please try again.", "OK");
			}
		}

		private async void ResendCode(object sender, EventArgs e)
		{
			// Only a PhoneVerify result counts as success; it is not stored, so the earlier user
			// id and number stay in use.
			var result = await _apiServices.ForgetPassword(phoneVerify.PhoneNumber);
			if (result is PhoneVerify)
			{
				lblTryAgain.IsVisible = true;
				lblTimer.IsVisible = true;
				StartTimer(0, 30);
			}
			else
			{
				await DisplayAlert("Failed", "Unable to send Reset code. Try again.", "OK");
			}
		}

		/// <summary>
		/// A non-null text moves focus forward, giving one character per box.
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
				// The last box ends entry instead of moving on.
				box4.Unfocus();
			}
		}


		private void box1_focused(object sender, FocusEventArgs e)
		{
			// Clearing on focus raises TextChanged with null, which the changed handlers ignore,
			// so focus stays here and the new character replaces the old.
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

		public void StartTimer(int min, int sec)
		{
			btnResendCode.IsVisible = false;
			lblTimer.IsVisible = true;
			int counter = sec;
			Device.StartTimer(TimeSpan.FromSeconds(1), () => {
				// Counts 30, 29 ... 0 shown as "00:29" ... "00:00"; when min is 0 the wrap to
				// 59 is undone below. The count is kept here, where the stop check reads it; the
				// label and the button are changed on the main thread.
				counter--;
				// With min 1 and sec 0, the first tick gives counter -1, which becomes 59 and min
				// 0, shown as "00:59".
				if (counter < 0)
				{
					counter = 59;
					min--;
					if (min < 0)
					{
						min = 0;
						sec = 0;
						counter = 0;
					}
				}
				var time = string.Format("{0:00}:{1:00}", min, counter);
				Device.BeginInvokeOnMainThread(() => lblTimer.Text = time);

				if (min == 0 && counter == 0)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						lblTimer.IsVisible = false;
						lblTryAgain.IsVisible = false;
						btnResendCode.IsVisible = true;
					});
					// Returning false stops the repeating timer.
					return false;
				}
				return true;
			});
		}
	}
}
