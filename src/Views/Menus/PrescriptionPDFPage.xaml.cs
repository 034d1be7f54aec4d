/*
 * Shows a prescription PDF and lets the user save it through a platform downloader service. The
 * constructor uses the given link, or keeps the built-in one when the argument is null or empty.
 * Android receives the link as Uri and other platforms as Source. A download runs behind a waiting
 * popup, and its result comes back later through the downloader's event, which the page handles
 * only while it is showing.
 */
using ZenteTo.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Rg.Plugins.Popup.Services;
using ZenteTo.Views.Templates;
using System;
using ZenteTo.Services;
using ZenteTo.Helper;

namespace ZenteTo.Views.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrescriptionPDFPage : ContentPage
    {
        private string link = "http://www.africau.edu/images/default/sample.pdf";
        /// <summary>
        /// Resolved once per page; its OnFileDownloaded event is the only way the save result
        /// reaches this page.
        /// </summary>
        IDownloader downloader = DependencyService.Get<IDownloader>();

        public PrescriptionPDFPage(string _link)
        {
            InitializeComponent();
            if (!string.IsNullOrEmpty(_link))
                link = _link;
            if (Device.RuntimePlatform == "Android")
            {
                pdfView.Uri = link;
                // Pinch zoom is turned on while the on-screen zoom buttons stay hidden.
                pdfView.On<Android>().EnableZoomControls(true);
                pdfView.On<Android>().DisplayZoomControls(false);
            }
            else
                pdfView.Source = link;
        }

        protected async override void OnAppearing()
        {
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor(Color.White);
            // Subscribed while the page shows and removed when it goes, so the shared downloader
            // neither keeps closed pages alive nor has them show the result too.
            downloader.OnFileDownloaded += OnFileDownloaded;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            downloader.OnFileDownloaded -= OnFileDownloaded;
            base.OnDisappearing();
        }

        private void OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            // FileSaved, set by the downloader, is what picks the success or error alert.
            if (e.FileSaved)
            {
                DisplayAlert("", "Prescription File Saved Successfully You can find it in Welrenex_Downloads Folder.", "Close");
            }
            else
            {
                DisplayAlert("", "Error saving file. Please try again.", "Close");
            }
        }

        async void BackButton(object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void DownloadPDF(object sender, System.EventArgs e)
        {
            try
            {
                await PopupNavigation.PushAsync(new WaitingPopup("Downloading file ..."), false);
                if (!string.IsNullOrEmpty(link))
                {
                    string filename = "prescription-" + DateTime.Now.ToString("MM-dd-yy-hh-mm-ss") + ".pdf";
                    // Not awaited, so the catch below only sees exceptions thrown while the
                    // download is starting; the saved-or-failed outcome arrives in
                    // OnFileDownloaded.
                    downloader.DownloadFile(link, "Welrenex_Downloads", filename);
                }

            }
            catch (Exception)
            {
                await DisplayAlert("", "Downloading file failed. Please try again.", "Ok");
            }
            // Kept in its own try so the popups are removed after both success and failure, and a
            // failure to remove them is ignored.
            try
            {
                await PopupNavigation.PopAllAsync(true);
            }
            catch { }
        }
    }
}
