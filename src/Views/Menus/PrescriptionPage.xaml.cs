/*
 * Loads the latest prescriptions from the API service when the page is constructed and shows them
 * in one of two lists, switched by two tappable labels. A waiting popup stays up during the load,
 * and then all popups are closed. A null or empty result shows the no-data label instead of the
 * lists. The download list holds print links for up to five distinct medical history ids, highest
 * first, and tapping one opens it in the system browser. Save results raised by the platform
 * downloader are reported in alerts.
 */
using ZenteTo.Helper;
using ZenteTo.Services;
using ZenteTo.Views.Templates;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace ZenteTo.Views.Menus {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrescriptionPage : ContentPage {
        /// <summary>
        /// The platform downloader is resolved through DependencyService, and the constructor
        /// subscribes to its OnFileDownloaded event.
        /// </summary>
        private IDownloader downloader = DependencyService.Get<IDownloader>();
        private string address = "https://drive.google.com/viewerng/viewer?embedded=true&url=http://203.0.113.10/PrescriptionGeneratePdf/Print?medicalHistoryId=900";
        private ApiServices _apiServices = new ApiServices();
        /// <summary>
        /// Filled by setLatestPrescription and then bound as the items source of the download list.
        /// </summary>
        private List<string> PrescriptionDownloads = new List<string>();
        private string baseUrl = App.baseUrl;

        public PrescriptionPage() {
            setLatestPrescription();
            InitializeComponent();
            // Because of this subscription, every save result the downloader raises shows an alert
            // on this page.
            downloader.OnFileDownloaded += OnFileDownloaded;
        }

        private void OnFileDownloaded(object sender, DownloadEventArgs e) {
            if (e.FileSaved) {
                DisplayAlert("", "Prescription File Saved Successfully You can find it in Welrenex_Downloads Folder.", "Close");
            }
            else {
                DisplayAlert("", "Error saving file. Please try again.", "Close");
            }
        }

        /// <summary>
        /// This method is async void, so the constructor does not wait for it and the lists fill
        /// whenever the API call returns.
        /// </summary>
        private async void setLatestPrescription() {
            await PopupNavigation.Instance.PushAsync(new WaitingPopup("Loading your Prescriptions ..."), false);
            var data = await _apiServices.GetLatestPrescription();
            if(data!= null && data.Count > 0) {
                lblNoData.IsVisible = false;
                BindableLayout.SetItemsSource(PrescriptionListView, data);
                var i = 0;
                var medicalHistoryIds = new List<int>();
                // Records with the same id yield one link, and i counts only the links added. For
                // example, ids 9, 9, 7, 5, 4, 3, 2 give links for 9, 7, 5, 4 and 3.
                foreach (var item in data.OrderByDescending(p => p.Prescription.MedicalHistoryId)) {
                    if (i >= 5)
                        break;
                    if(!medicalHistoryIds.Contains(item.Prescription.MedicalHistoryId)) {
                        PrescriptionDownloads.Add(baseUrl+ "/PrescriptionGeneratePdf/Print?medicalHistoryId=" + item.Prescription.MedicalHistoryId.ToString());
                        medicalHistoryIds.Add(item.Prescription.MedicalHistoryId);
                        i++;
                    }
                }
                // The view list is bound to every record, while this list gets at most five links.
                BindableLayout.SetItemsSource(PrescriptionDownloadList, PrescriptionDownloads);
            }
            else {
                lblNoData.IsVisible = true;
            }
            // Errors while closing the popups are swallowed, so the load still ends quietly.
            try {
                await PopupNavigation.PopAllAsync(true);
            }
            catch { }
        }

        protected async override void OnAppearing() {
            // The status bar is set to white each time the page appears.
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor(Color.White);
            base.OnAppearing();
        }

        private void FlyOutOpener(object sender, EventArgs e) {
            Shell.Current.FlyoutIsPresented = true;
        }

        /// <summary>
        /// The active mode's label turns orange-red and the other turns black. DownloadModeTapped
        /// is the mirror image.
        /// </summary>
        private void ViewModeTapped(object sender, EventArgs e) {
            PrescriptionDownloadList.IsVisible = false;
            PrescriptionListView.IsVisible = true;
            lblDownloadMode.TextColor = Color.Black;
            lblViewMode.TextColor = Color.OrangeRed;
        }

        private void DownloadModeTapped(object sender, EventArgs e) {
            PrescriptionListView.IsVisible = false;
            PrescriptionDownloadList.IsVisible = true;
            lblViewMode.TextColor = Color.Black;
            lblDownloadMode.TextColor = Color.OrangeRed;
        }

        private async void DownloadPDF(object sender, EventArgs e) {
            // The sender is cast to a Button and must carry a string CommandParameter. Any other
            // value leaves url null, and nothing happens.
            var url = (sender as Button).CommandParameter as string;
            if(url != null && !string.IsNullOrEmpty(url)) {
                try {
                    await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
                }
                catch(Exception ex) {
                    await DisplayAlert("", "An unexpected error occured. No browser may be installed on the device.", "Ok");
                }
            }
        }
    }
}
