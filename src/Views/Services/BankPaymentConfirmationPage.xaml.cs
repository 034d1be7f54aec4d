/*
 * Lets a user confirm a bank deposit for a subscription payment or a medical package payment by
 * entering a depositor, a transaction reference and a date, with an optional photo of the deposit
 * slip. The constructor stores whichever payment objects were passed and binds the chosen bank to
 * the info layout. The camera and gallery handlers each replace the single held stream with the
 * newest photo and show it in the preview. ConfirmPayment builds a BankPayment from the form and
 * sends it with that stream to the matching ApiServices call. A waiting popup covers the request,
 * and on success the page returns to the navigation root.
 */
using System;
using ZenteTo.Renderer;
using ZenteTo.Services;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenteTo.Models;
using System.IO;
using Plugin.Media;
using Plugin.Media.Abstractions;
using ZenteTo.Views.Templates;
using Rg.Plugins.Popup.Extensions;

namespace ZenteTo.Views.Services
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BankPaymentConfirmationPage : ContentPage
    {
        /// <summary>
        /// Either payment may be null; ConfirmPayment sends one request for each of usp and
        /// userMedicalPackagePayment that is set.
        /// </summary>
        UserSubscriptionPayment usp;
        Bank SELECTED_BANK;
        ApiServices _apiServices = new ApiServices();
		
        /// <summary>
        /// Slip photo uploaded by ConfirmPayment; while it is null a transaction id must be entered
        /// instead.
        /// </summary>
        Stream stream;
        UserMedicalPackagePayment userMedicalPackagePayment;
        public BankPaymentConfirmationPage(UserSubscriptionPayment _usp = null, UserMedicalPackagePayment _userMedicalPackagePayment = null, Bank _SELECTED_BANK = null)
        {
            InitializeComponent();
            usp = _usp;
            userMedicalPackagePayment = _userMedicalPackagePayment;
            SELECTED_BANK = _SELECTED_BANK;
            SelectedBankInfoLayout.BindingContext = SELECTED_BANK;
            // The deposit date defaults to today and can be changed by the user.
            DepositedDate.Date = DateTime.Now;
        }

        protected override async void OnAppearing()
        {
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor(Color.White);
            base.OnAppearing();
        }

        /// <summary>
        /// Both platform branches add zero, so the result equals the label's current height: a
        /// 20-unit label is raised to y = -20.
        /// </summary>
        private double GetPlaceholderDistance(Label control)
        {
            double placeholderDistance = 0;
            if (Device.RuntimePlatform == "iOS")
            {
                placeholderDistance = 0;
            }
            else
            {
                placeholderDistance = 0;
            }
            placeholderDistance = control.Height + placeholderDistance;

            return placeholderDistance;
        }
        private async void DepostedBy_Focused(object sender, FocusEventArgs e)
        {
            DepositedByPlaceHolder.TextColor = Color.Gray;
            var control = DepositedByPlaceHolder;
            double placeholderDistance = GetPlaceholderDistance(control);
            // Slides the placeholder up by its own height over 250 ms so it sits above the entry
            // while the user types.
            await control.TranslateTo(0, -placeholderDistance, 250);
        }

        private async void DepostedBy_Unfocused(object sender, FocusEventArgs e)
        {
            {
                // Only the text and background are reset here; the label keeps its raised
                // position.
                DepositedByPlaceHolder.Text = "Deposited By";
                DepositedByPlaceHolder.BackgroundColor = Color.White;
            }
        }

        private async void TransactionRefId_Focused(object sender, FocusEventArgs e)
        {
            TransactionNumberPlaceHolder.TextColor = Color.Gray;
            var control = TransactionNumberPlaceHolder;
            double placeholderDistance = GetPlaceholderDistance(control);
            await control.TranslateTo(0, -placeholderDistance, 250);
        }

        private async void TransactionRefId_Unfocused(object sender, FocusEventArgs e)
        {
            {
                TransactionNumberPlaceHolder.Text = "Transaction Ref Id";
                TransactionNumberPlaceHolder.BackgroundColor = Color.White;
            }
        }

        async void BackButtonClicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void OpenCameraTapped(object sender, System.EventArgs e)
        {
            // Both checks must pass, so a device with a camera that cannot take photos also gets
            // the alert.
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("No Camera", ":( No camera avaialble.", "OK");
                return;
            }

            // The timestamp runs to ten-thousandths of a second, so repeated captures get distinct
            // file names.
            string fname = "slip_" + (DateTime.Now.ToString("yyyyMMddHHmmssffff"));

            var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                PhotoSize = PhotoSize.Medium,
                Directory = "Slips",
                Name = fname + ".jpg"
            });

            if (file == null)
            {
                await DisplayAlert("No file caputred Try again.", "", "Ok");
                return;
            }
            else
            {
                this.stream?.Dispose();
                this.stream = file.GetStream();
                // The preview opens its own stream from the file and disposes the MediaFile after
                // that, separate from the held stream sent on confirm.
                preview.Source = ImageSource.FromStream(() =>
                {
                    var stream = file.GetStream();
                    file.Dispose();
                    return stream;
                });
            }
        }

        async void SelectPhotoFileTapped(object sender, System.EventArgs e)
        {

            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await DisplayAlert("Photos Not Supported", ":( Permission not granted to photos.", "OK");
                return;
            }

            var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
            {
                PhotoSize = PhotoSize.Medium
            });

            if (file == null)
            {
                await DisplayAlert("No file caputred. Please try again.", "",
                "Ok");
                return;
            }
            else
            {
                // A later pick or capture replaces (and closes) the stream that is held, so only
                // the newest photo is sent.
                this.stream?.Dispose();
                this.stream = file.GetStream();
                preview.Source = ImageSource.FromStream(() =>
                {
                    var stream = file.GetStream();
                    file.Dispose();
                    return stream;
                });

            }
        }
        async void ConfirmPayment(System.Object sender, System.EventArgs e)
        {
            // At least one of a slip photo or a transaction id is required; the depositor name is
            // optional.
            if (this.stream == null
                && string.IsNullOrEmpty(TransactionId.Text))
            {
                await DisplayAlert("", "Please insert Transaction Id or select screenshot of your deposit slip.", "Ok");
                return;
            }

            // Pushed without animation; PopAllAsync below removes it whatever the result.
            await PopupNavigation.PushAsync(new WaitingPopup("Please wait ..."), false);

            // SELECTED_BANK must be set by the caller, since its BankId is read here.
            BankPayment bankPayment = new BankPayment()
            {
                BankId = SELECTED_BANK.BankId

            };

            if (!string.IsNullOrEmpty(DepositedBy.Text))
            {
                bankPayment.DepositedBy = DepositedBy.Text;
            }

            if (!string.IsNullOrEmpty(TransactionId.Text))
            {
                bankPayment.TransactionId = TransactionId.Text;
            }

            bankPayment.DepositeDate = DepositedDate.Date;

            // Stays false when neither payment object was given, which leads to the failure alert.
            bool result = false;

            if (this.usp != null)
            {
                bankPayment.UserSubscriptionPaymentId = this.usp.UserSubscriptionPaymentId;
                result = await _apiServices.ConfirmBankPayment(bankPayment, stream);
            }

            // When both payments are set, both requests run and result holds only the package
            // call's outcome.
            if (userMedicalPackagePayment != null)
            {
                bankPayment.UserMedicalPackagePaymentId = userMedicalPackagePayment.UserMedicalPackagePaymentId;
				result = await _apiServices.ConfirmPackageBankPayment(bankPayment, stream);
            }

            // Only the preview is cleared; the held stream stays, so a retry after failure sends
            // the same photo.
            preview.Source = null;

            try
            {
                // Errors from closing the popups are swallowed so the result alert is still shown.
                await PopupNavigation.PopAllAsync(true);
            }
            catch { }


            if (result)
            {
                await DisplayAlert("", "Your request is submitted successfully. We will review and get back to you shortly. Thank you.", "Ok");
                // Returns to the root page, skipping any pages pushed before this one.
                await Navigation.PopToRootAsync();
            }
            else
            {
                await DisplayAlert("", "Processing your request failed. Please try again.", "Ok");
            }
        }

       
    }
}
