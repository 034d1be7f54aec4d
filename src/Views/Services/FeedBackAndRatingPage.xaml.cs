/*
 * Lets the user rate and comment on the person and service shown, then submits that feedback. The
 * constructor keeps the passed FeedbackInfo and fills the labels from it. The submit handler
 * writes the star value and text into that same object and sends it through ApiServices behind a
 * waiting popup. It then closes the popup and alerts the outcome.
 */
using System;
using ZenteTo.Models;
using ZenteTo.Services;
using ZenteTo.Views.Templates;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Services
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedBackAndRatingPage : ContentPage
    {
        /// <summary>
        /// Kept from the constructor so btnRating can fill in Rating and Feedback before sending
        /// it.
        /// </summary>
        FeedbackInfo feedbackInfo;
        ApiServices _apiServices = new ApiServices();
        public FeedBackAndRatingPage(FeedbackInfo _feedbackInfo)
        {
            InitializeComponent();
      
            feedbackInfo = _feedbackInfo;
            FullName.Text = _feedbackInfo.HCPfullName;
            MedicalServiceName.Text = _feedbackInfo.MedicalServiceName;
            Photo.Source = _feedbackInfo.Photo;
            Qualifications.Text = _feedbackInfo.Qualification;
        }

        private async void btnRating(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new WaitingPopup("Submitting ..."));

            feedbackInfo.Rating = hcpRatingBar.SelectedStarValue;
            feedbackInfo.Feedback = Feedback.Text;

            bool status = await _apiServices.CreateFeedbackAndRating(feedbackInfo);

            try
            {
                // Errors from closing the popups are ignored so the result alert still appears.
                await PopupNavigation.Instance.PopAllAsync();
            }
            catch { }

            if (status)
            {
                await DisplayAlert("", "Feedback saved successfully!. Thank you.", "Ok");
                // Success returns to the navigation root, as the back button does.
                await Navigation.PopToRootAsync();
            }
            else
            {
                // Failure leaves the page and its entered rating and text in place for another
                // try.
                await DisplayAlert("", "Submitting feedback failed. Please try again.", "Ok");
            }
        }

        protected override async void OnAppearing()
        {
            // Set each time the page appears, through the platform's registered
            // IStatusBarStyleManager.
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor(Color.White);

            base.OnAppearing();
        }
        private async void BackButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopToRootAsync();
        }

    }

}
