/*
 * Code-behind for a page that sets the status bar to white each time it appears and pops itself
 * off the navigation stack when its back button is clicked.
 */
using System;

using Xamarin.Forms;
using ZenteTo.Services;
namespace ZenteTo.Views.Account
{
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();
        }
        protected override async void OnAppearing()
        {
            // Runs on every appearance, not only the first, so returning to this page reapplies
            // white.
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor(Color.White);
            base.OnAppearing();
        }
        async void BackButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
