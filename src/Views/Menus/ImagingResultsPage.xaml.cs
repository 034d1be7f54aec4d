/*
 * Code-behind for a page that fetches imaging results from two sources, merges them into one list
 * and lets the user open an attachment in a browser. The constructor starts setData, which waits
 * for both fetches in turn, rewrites each item's relative links into full addresses via
 * FormatLink, flags whether a result text exists, tags the source, and binds the merged collection
 * to the list or shows the no-data label. DownloadFile reads the tapped item from the layout's
 * binding context.
 */
using ZenteTo.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenteTo.Models;

namespace ZenteTo.Views.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImagingResultsPage : ContentPage
    {
        ApiServices _apiServices = new ApiServices();
        /// <summary>
        /// Both addresses are read once when the page is built, so later changes to the App values
        /// do not reach this page.
        /// </summary>
        string baseUrl = App.baseUrl;
        string pdcUrl = App.pdcUrl;
        public ImagingResultsPage()
        {
            InitializeComponent();
            // setData is async void and not awaited, so the constructor returns while the fetches
            // are still running.
            setData();
        }

        public async void setData()
        {
            busyIndicator.IsVisible = true;
            busyIndicator.IsRunning = true;

            ObservableCollection<ImagingResultInfo> AllImages = new ObservableCollection<ImagingResultInfo>();
            ObservableCollection<ImagingResultInfo> Images = await _apiServices.GetImagingResults();
            // The second fetch starts only after the first completes, and the busy indicator stays
            // up until both are done.
            ObservableCollection<ImagingResultInfo> pdcImages = await _apiServices.GetPDCImagingResults();

            busyIndicator.IsVisible = false;
            busyIndicator.IsRunning = false;
            if (Images != null && Images.Count > 0)
            {
                foreach (ImagingResultInfo ImageInfo in Images)
                {
                    // Each item must have non-null ImagingOrder and ImageOrderRequest, or these
                    // lines throw; a null or empty Logo becomes null.
                    ImageInfo.ImagingOrder.Logo = FormatLink(ImageInfo.ImagingOrder.Logo);
                    if (!string.IsNullOrEmpty(ImageInfo.ImageOrderRequest.Result))
                    {
                        ImageInfo.ResultFlag = true;
                    }
                    else
                    {
                        ImageInfo.ResultFlag = false;
                    }
                    if (!string.IsNullOrEmpty(ImageInfo.AttachmentLink))
                    {
                        ImageInfo.AttachmentLink = FormatLink(ImageInfo.AttachmentLink);
                    }

                    // Each item gets a fixed provider label so the list can tell the two sources
                    // apart.
                    ImageInfo.provider = "Welrenex";
                    AllImages.Add(ImageInfo);
                }
            }
            if (pdcImages != null && pdcImages.Count > 0)
            {
                foreach (ImagingResultInfo ImageInfo in pdcImages)
                {
                    // Second-source links use pdcUrl instead of baseUrl as their prefix.
                    ImageInfo.ImagingOrder.Logo = FormatLink(ImageInfo.ImagingOrder.Logo, pdcUrl);

                    if (!string.IsNullOrEmpty(ImageInfo.ImageOrderRequest.Result))
                    {
                        ImageInfo.ResultFlag = true;
                    }
                    else
                    {
                        ImageInfo.ResultFlag = false;
                    }
                    if (!string.IsNullOrEmpty(ImageInfo.AttachmentLink))
                    {
                        ImageInfo.AttachmentLink = FormatLink(ImageInfo.AttachmentLink, pdcUrl);
                    }
                    ImageInfo.provider = "PDC";
                    AllImages.Add(ImageInfo);

                }
            }
            // The list source is only set when at least one item arrived from either source;
            // otherwise just the no-data label is shown.
            if(AllImages.Count > 0)
            {
                BindableLayout.SetItemsSource(ImageResultList, AllImages);
            }
            else
            {
                lblNoData.IsVisible = true;
            }
            
        }
       
        /// <summary>
        /// Turns a server-relative path into a full address: backslashes become slashes and the
        /// first character is dropped before baseUrl (or the given address) is prepended. For
        /// example "\files\a.png" becomes "files/a.png" and then baseUrl + "files/a.png". A null
        /// or empty link gives null.
        /// </summary>
        public string FormatLink(string link, string address = null)
        {
            if(!string.IsNullOrEmpty(link))
            {
                link = link.Replace(@"\", "/");
                // The first character is dropped whatever it is, so a one-character link such as
                // "a" yields just the prefix address.
                link = link.Remove(0, 1);
                return (address ?? baseUrl) + link;
            }
            return null;
            
        }
        async void DownloadFile(System.Object sender, System.EventArgs e)
        {
            try
            {
                // If the sender is not a StackLayout, the cast throws and the outer catch shows
                // the download-failed alert.
                ImagingResultInfo imgInfo = ((StackLayout)sender).BindingContext as ImagingResultInfo;
                if (imgInfo != null && !string.IsNullOrEmpty(imgInfo.AttachmentLink))
                {
                    try
                    {
                        // Failures while opening the browser are handled here by the inner catch,
                        // so they show the no-browser message, not the download-failed one.
                        await Browser.OpenAsync(imgInfo.AttachmentLink);
                    }
                    catch (Exception ex)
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

        protected override async void OnAppearing()
        {
            // The status bar is set to white each time the page appears, through the platform
            // service registered for IStatusBarStyleManager.
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor(Color.White);
            base.OnAppearing();
        }
        
    }
}
