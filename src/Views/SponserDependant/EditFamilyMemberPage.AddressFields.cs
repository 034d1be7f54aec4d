/*
 * Gives the zone, woreda and house-number entries on a page for editing a sponsored dependant a
 * floating-label effect. On focus, an entry's frame and label turn blue, and an empty entry's
 * label slides up by GetPlaceholderDistance over 250 ms. On unfocus, they return to grey and an
 * empty entry's label slides back. The constructor binds the page to the given view model, and the
 * close handler pops the page.
 */
using ZenteTo.Helpers;
using ZenteTo.ViewModels.SponsoredDependants;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.SponserDependant
{
	public partial class EditFamilyMemberPage : ContentPage
	{
		public SponsoreeViewModel viewModel;
		public string pageTitle;

		public EditFamilyMemberPage(SponsoreeViewModel model, string title)
		{
			InitializeComponent();

			// The view model becomes the BindingContext, so the page's bindings read and write
			// that same instance; the title is only stored.
			BindingContext = this.viewModel = model;
			this.pageTitle = title;
		}

		private async void ZoneTextBox_Focused(object sender, FocusEventArgs e)
		{
			ZoneFrame.BorderColor = Color.FromHex("#61a2f7");
			ZonePlaceholderLabel.TextColor = Color.FromHex("#61a2f7");

			// The label moves only when the entry is empty; with text present, its position is
			// left unchanged.
			if (string.IsNullOrEmpty(Zone.Text))
			{
				await ZonePlaceholderLabel.TranslateTo(0, -GetPlaceholderDistance(ZonePlaceholderLabel), 250);
			}
		}

		private async void ZoneTextBox_Unfocused(object sender, FocusEventArgs e)
		{
			ZoneFrame.BorderColor = Color.LightGray;
			ZonePlaceholderLabel.TextColor = Color.Gray;

			// TranslateTo(0, 0) clears the label's offset back to its layout position, and a
			// filled entry keeps whatever offset its label has.
			if (string.IsNullOrEmpty(Zone.Text))
			{
				await ZonePlaceholderLabel.TranslateTo(0, 0, 250);
			}
		}

		private async void WoredaTextBox_Focused(object sender, FocusEventArgs e)
		{
			WoredaFrame.BorderColor = Color.FromHex("#61a2f7");
			WoredaPlaceholderLabel.TextColor = Color.FromHex("#61a2f7");

			if (string.IsNullOrEmpty(Woreda.Text))
			{
				await WoredaPlaceholderLabel.TranslateTo(0, -GetPlaceholderDistance(WoredaPlaceholderLabel), 250);
			}
		}

		private async void WoredaTextBox_Unfocused(object sender, FocusEventArgs e)
		{
			WoredaFrame.BorderColor = Color.LightGray;
			WoredaPlaceholderLabel.TextColor = Color.Gray;

			if (string.IsNullOrEmpty(Woreda.Text))
			{
				await WoredaPlaceholderLabel.TranslateTo(0, 0, 250);
			}
		}

		private async void HouseNumberTextBox_Focused(object sender, FocusEventArgs e)
		{
			HouseNumberFrame.BorderColor = Color.FromHex("#61a2f7");
			HouseNumberPlaceholderLabel.TextColor = Color.FromHex("#61a2f7");

			if (string.IsNullOrEmpty(HouseNumber.Text))
			{
				await HouseNumberPlaceholderLabel.TranslateTo(0, -GetPlaceholderDistance(HouseNumberPlaceholderLabel), 250);
			}
		}

		private async void HouseNumberTextBox_Unfocused(object sender, FocusEventArgs e)
		{
			HouseNumberFrame.BorderColor = Color.LightGray;
			HouseNumberPlaceholderLabel.TextColor = Color.Gray;

			if (string.IsNullOrEmpty(HouseNumber.Text))
			{
				await HouseNumberPlaceholderLabel.TranslateTo(0, 0, 250);
			}
		}

		async void ClosePage(object sender, System.EventArgs e)
		{
			// PopAsync removes this page from the navigation stack and shows the page beneath it.
			await Navigation.PopAsync();
		}
	}
}
