/*
 * Shows one medical category: the constructor keeps the category, puts its Title in the title
 * label and binds its Services to the package list. Each time the page appears, the status bar
 * takes the app's PrimaryDarkColor, and the back button pops the page.
 */
using ZenteTo.Models;
using ZenteTo.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Services
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MedicalServiceDetailsPage : ContentPage
    {
        MedicalCategoriesWithServices categoryInformation;
        public MedicalServiceDetailsPage(MedicalCategoriesWithServices _categoryInformation)
        {
            InitializeComponent();
            categoryInformation = _categoryInformation;
            lblPackageTitle.Text = _categoryInformation.Title;
            // Each service in Services becomes one item of PackageItemsList.
            BindableLayout.SetItemsSource(PackageItemsList, _categoryInformation.Services);
        }

        protected override async void OnAppearing()
        {
            // Throws if PrimaryDarkColor is missing from the app resources or is not a Color.
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor((Color)Application.Current.Resources["PrimaryDarkColor"]);
            base.OnAppearing();
        }

        async void BackClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void BuyNowClicked(object sender, EventArgs e)
        {
        }
    }
}
