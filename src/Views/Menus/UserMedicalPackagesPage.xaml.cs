/*
 * Shows the signed-in user's medical packages and lets them pay for or inspect each one. setData
 * fetches the packages through ApiServices behind a waiting popup, marks each as active or
 * inactive from its payment's transaction status, and binds the list to UserMedicalPackagesLayout.
 * It runs from the constructor and again every time the page appears. Row buttons and titles read
 * their package from their BindingContext and push a payment page or a details page onto the
 * navigation stack.
 */
using ZenteTo.Models;
using ZenteTo.Services;
using ZenteTo.Views.Payment;
using ZenteTo.Views.Services;
using ZenteTo.Views.Templates;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ZenteTo.Views.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserMedicalPackagesPage : ContentPage
    {
      
        /// <summary>
        /// Single API client for this page, used by every setData call.
        /// </summary>
        private readonly ApiServices _apiServices = new ApiServices();
        public UserMedicalPackagesPage()
        {
            InitializeComponent();
            setData();
        }

        protected override void OnAppearing()
        {
            var statusBar = DependencyService.Get<IStatusBarStyleManager>();
            statusBar.SetStatusBarColor((Color)Application.Current.Resources["PrimaryDarkColor"]);

            base.OnAppearing();
            // Reloading on each appearance means the list is fetched again after returning from a
            // pushed payment or details page.
            setData();
            base.OnAppearing();
         
        }

        /// <summary>
        /// Shows a waiting popup, awaits the package list, sets display fields on each item, binds
        /// the items, then closes every open popup.
        /// </summary>
        public async void setData()
        {
            await PopupNavigation.Instance.PushAsync(new WaitingPopup("Loading data ..."), true);
            var data = await _apiServices.GetUserPackages();
            if (data != null)
            {
                foreach (var item in data)
                {
                    // Only Approved counts as paid; any other TransactionStatus value shows the
                    // item as In-Active in red with IsPaymentCompleted false.
                    if (item.UserMedicalPackagePayment.TransactionStatus == TransactionStatus.Approved)
                    {
                        item.Status = "Active";
                        item.StatusColor = "Green";
                        item.IsPaymentCompleted = true;
                    }
                    else
                    {
                        item.Status = "In-Active";
                        item.StatusColor = "Red";
                        item.IsPaymentCompleted = false;
                    }
                }

                // Runs only when data is non-null, so a null result leaves the previously bound
                // items on screen.
                BindableLayout.SetItemsSource(UserMedicalPackagesLayout, data);
            }

            // Popups are closed even when data is null; any exception from closing them is
            // discarded.
            try
            {
                await PopupNavigation.Instance.PopAllAsync(true);
            }
            catch
            { }

        }

        private async void ConfirmPaymentClicked(object sender, EventArgs e)
        {
            // The button's BindingContext is the row's package item from the bound list.
            var selectedSender = ((Button)sender).BindingContext;

            if (selectedSender is SingleUserPackageInformation selectedPackage)
            {
                // ETB with a Telebirr URL opens TelebirrPaymentPage; ETB without one opens
                // SelectBankPage; any other currency, such as USD, opens StripePaymentPage.
                if (selectedPackage.UserMedicalPackagePayment.Currency == "ETB")
                {
                    if (selectedPackage.UserMedicalPackagePayment.TelebirrPaymentUrl != null)
                    {
                        TelebirrPaymentPage paymentPage = new TelebirrPaymentPage(selectedPackage.UserMedicalPackagePayment.TelebirrPaymentUrl);
                        await Navigation.PushAsync(paymentPage);
                    }
                    else
                    {
                        SelectBankPage selectBankPage = new SelectBankPage(null, selectedPackage.UserMedicalPackagePayment);
                        await Navigation.PushAsync(selectBankPage);
                    }

                }
                else
                {
                    StripePaymentPage paymentPage = new StripePaymentPage(null, selectedPackage.UserMedicalPackagePayment);
                    await Navigation.PushAsync(paymentPage);
                }
            }
        }


        private void FlyOutOpener(object sender, EventArgs e)
        {
            // Opens the Shell flyout menu.
            Shell.Current.FlyoutIsPresented = true;
        }

        private async void TitleClicked(object sender, EventArgs e)
        {
            // The tapped label's BindingContext is the row item, whose MedicalPackage is passed to
            // PackageDetailsPage.
            var selectedSender = ((Label)sender).BindingContext;
            if (selectedSender is SingleUserPackageInformation selectedPackage)
            {
                PackageDetailsPage packageDetailsPage = new PackageDetailsPage(selectedPackage.MedicalPackage);
                await Navigation.PushAsync(packageDetailsPage);
            }


        }
    }
}
