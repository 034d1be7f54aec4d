/*
 * Shows one package's title, price and item list, and lets the user go back or continue to
 * choosing members. The constructor fills the labels once from the PackageInformation it receives
 * and keeps it for the buy step.
 */
using ZenteTo.Models;
using ZenteTo.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Services
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PackageDetailsPage : ContentPage
    {
        PackageInformation packageInformation;
        public PackageDetailsPage(PackageInformation _packageInformation)
        {
            InitializeComponent();
            this.packageInformation = _packageInformation;
            lblPackageTitle.Text = packageInformation.Title;
            // Only an exact "ETB" match shows the birr price; any other value, including null or
            // "etb", falls through to PriceInUSD.
            if (packageInformation.SelectedCurrency == "ETB")
            {
                lblPrice.Text = "ETB " + packageInformation.Price.ToString();
            }
            else
            {
                lblPrice.Text = "USD " + packageInformation.PriceInUSD.ToString();
            }
            BindableLayout.SetItemsSource(PackageItemsList, packageInformation.Items);
        }

        protected override async void OnAppearing()
        {
            // This runs on every appearance, so the colour is set again when the user returns from
            // the members page.
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor((Color)Application.Current.Resources["PrimaryDarkColor"]);
            base.OnAppearing();
        }

        async void BackClicked(object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void BuyNowClicked(object sender, System.EventArgs e)
        {
            // The page is handed the same packageInformation that was used to fill this page's
            // labels.
            SelectPackageMembersPage page = new SelectPackageMembersPage(packageInformation);
            await Navigation.PushAsync(page);
        }
    }
}
