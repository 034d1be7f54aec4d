/*
 * Loads imaging results from the API when the page is built, turns each stored logo and attachment
 * path into a full URL under App.pdcUrl, and sets ResultFlag to whether the item has result text.
 * The list is then bound to ImageResultList. A busy indicator shows while the request runs, and
 * lblNoData shows when nothing comes back. Tapping an item opens its attachment in the system
 * browser.
 */
using ZenteTo.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PDCResultsPage : ContentPage
    {
        ApiServices _apiServices = new ApiServices();
        /// <summary>
        /// Read once, when the page is built.
        /// </summary>
        string pdcUrl = App.pdcUrl;
        public PDCResultsPage()
        {
            InitializeComponent();
            // setData is async void, so the constructor returns before the results arrive.
            setData();
        }
        public async void setData()
        {
            busyIndicator.IsVisible = true;
            busyIndicator.IsRunning = true;

            var results = await _apiServices.GetPDCImagingResults();

            busyIndicator.IsVisible = false;
            busyIndicator.IsRunning = false;
            // A null or empty list shows lblNoData, but it is still bound at the end.
            if (results != null && results.Count > 0)
            {
                foreach (var item in results)
                {
                    // The logo is formatted even when it is empty, and an empty logo becomes null.
                    item.ImagingOrder.Logo = FormatLink(item.ImagingOrder.Logo);

                    if (!String.IsNullOrEmpty(item.ImageOrderRequest.Result))
                    {
                        item.ResultFlag = true;
                    }
                    else
                    {
                        item.ResultFlag = false;
                    }

                    // An empty attachment stays as it is, so DownloadFile skips it.
                    if (!String.IsNullOrEmpty(item.AttachmentLink))
                    {
                        item.AttachmentLink = FormatLink(item.AttachmentLink);
                    }

                }
            }
            else
            {
                lblNoData.IsVisible = true;
            }
            // Binding comes after the loop, so the item template sees the formatted links and
            // flags.
            BindableLayout.SetItemsSource(ImageResultList, results);
        }

        /// <summary>
        /// Null or empty gives null so a missing logo or attachment leaves the bound Image or
        /// link empty.
        /// </summary>
        public string FormatLink(string link)
        {
            if (!String.IsNullOrEmpty(link))
            {
                link = link.Replace("\\", "/");
                // Drops the first character after the slashes are turned, so a stored path
                // "\files\a.pdf" becomes "files/a.pdf" and joins App.pdcUrl without a doubled
                // slash.
                link = link.Remove(0, 1);
                return pdcUrl + link;
            }
            return null;
        }

        async void DownloadFile(object sender, EventArgs e)
        {
            try
            {
                // If sender is not a StackLayout, the cast throws and the outer catch shows the
                // download-failed alert.
                var data = ((StackLayout)sender).BindingContext as Models.ImagingResultInfo;
                if (data != null && !String.IsNullOrEmpty(data.AttachmentLink))
                {
                    try
                    {
                        // Failures from the browser itself go to the inner catch.
                        await Browser.OpenAsync(data.AttachmentLink, BrowserLaunchMode.SystemPreferred);
                    }

                    catch (Exception)
                    {
                        await DisplayAlert("", "An unexpected error occured. No browser may be installed on the device.", "Ok");
                    }
                }
            }
            catch
            {
                await DisplayAlert("", "Downloading file failed. Please try again.", "Ok");
            }
        }

        void FlyOutOpener(System.Object sender, System.EventArgs e)
        {
            Shell.Current.FlyoutIsPresented = true;
        }

        protected async override void OnAppearing()
        {
            // The status bar is set to white each time the page appears.
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor(Color.White);
            base.OnAppearing();
        }
    }
}
