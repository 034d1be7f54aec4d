/*
 * Shows the patient's request history ten records at a time. The full list is loaded once from
 * ApiServices behind a waiting popup, and a growing leading slice of it is bound to listRequests.
 * The constructor starts setupRequests without awaiting it. Each "see more" tap widens the slice
 * by one page. Tapping an item opens the active-request page, or the feedback page for a completed
 * request that has a history id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZenteTo.Models;
using ZenteTo.Services;
using ZenteTo.Views.Services;
using ZenteTo.Views.Templates;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Service 
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceHistoryPage : ContentPage
    {
        /// <summary>
        /// The full history as returned by the API. requests holds only the slice currently shown.
        /// </summary>
        List<PatientRequestInformation> requestHistories = new List<PatientRequestInformation>();
        ObservableCollection<PatientRequestInformation> requests = new ObservableCollection<PatientRequestInformation>();
        private ApiServices _apiServices = new ApiServices();
        /// <summary>
        /// Counts the pages shown, starting at one. index * pageSize items are visible, so after
        /// one tap that is 2 * 10 = 20.
        /// </summary>
        int index = 1;
        int pageSize = 10;
        public ServiceHistoryPage()
        {
            InitializeComponent();
            // The constructor returns before the data arrives, since this async void call is not
            // awaited.
            setupRequests();
        }

        protected override void OnAppearing()
        {
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor(Color.White);
            base.OnAppearing();
        }

        public async void setupRequests()
        {
            await PopupNavigation.Instance.PushAsync(new WaitingPopup("Loading Request history ..."), true);
            requestHistories = await _apiServices.GetListOfRequestHistory();
            if (requestHistories != null)
            {
                // With 25 records, the first 10 are shown and the button appears. With 8 records,
                // all are shown and it stays hidden.
                if (requestHistories.Count > pageSize)
                {
                    requests = new ObservableCollection<PatientRequestInformation>(requestHistories.Take(index * pageSize).ToList());
                    btnSeeMore.IsVisible = true;
                }
                else
                {
                    requests = new ObservableCollection<PatientRequestInformation>(requestHistories.ToList());
                    btnSeeMore.IsVisible = false;
                }

                // Each pass builds a new collection, so the layout's items source is replaced
                // rather than appended to.
                BindableLayout.SetItemsSource(listRequests, requests);
            }
            else
            {
                await DisplayAlert("Request Failed", "Unable to get your request history. Check your connection and try again.", "Ok");
                try
                {
                    // The waiting popup is closed before leaving the page, and any error from
                    // closing it is ignored.
                    await PopupNavigation.Instance.PopAllAsync(true);
                }
                catch { }
                await Navigation.PopAsync();
            }
            // Runs on both the success and failure paths to remove the waiting popup, swallowing
            // any exception.
            try
            {
                await PopupNavigation.Instance.PopAllAsync(true);
            }
            catch { }
        }

        private async void BackButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
        private async void OnMedicalServiceSelected(object sender, EventArgs e)
        {
            var frame = sender as Frame;
            if (frame.GestureRecognizers.Count > 0)
            {
                // The tapped record is read from the first gesture recognizer's CommandParameter,
                // so the item template must set it there.
                var request = (PatientRequestInformation)((TapGestureRecognizer)frame.GestureRecognizers[0]).CommandParameter;
                if (request != null)
                {
                    // Requests with any other status do nothing when tapped.
                    if (request.Status == MedicalRequestStatus.Accepted)
                    {
                        ActiveRequestPage activePage = new ActiveRequestPage(request);
                        await Navigation.PushAsync(activePage);
                    }
                    else if (request.Status == MedicalRequestStatus.Completed)
                    {
                        // Completed requests without a positive MedicalHistoryId are not opened.
                        if(request.MedicalHistoryId > 0)
                        {
                            FeedBackAndRatingPage feedBackAndRatingPage = new FeedBackAndRatingPage(new FeedbackInfo
                            {
                                MedicalHistoryId = request.MedicalHistoryId,
                                HCPfullName = request.HcpFullName,
                                MedicalServiceName = request.MedicalServiceName,
                                Photo = request.PhotoPath,
                                Qualification = request.Qualifications
                            });
                            await Navigation.PushAsync(feedBackAndRatingPage);
                        }
                    }
                }
            }
        }
        private void OnSeeMoreClicked(object sender, EventArgs e)
        {
            // With 25 records, the first tap shows 20. The second tap takes 30 but gets only 25,
            // and since 25 >= 25 the button is hidden.
            if (requestHistories.Count > index * pageSize)
            {
                index++;
                requests = new ObservableCollection<PatientRequestInformation>(requestHistories.Take(index * pageSize).ToList());
                BindableLayout.SetItemsSource(listRequests, requests);
                if (requests.Count >= requestHistories.Count)
                {
                    btnSeeMore.IsVisible = false;
                }
            }
        }
    }
}
