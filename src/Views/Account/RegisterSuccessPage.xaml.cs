/*
 * Shows a XAML-defined page with its navigation bar hidden, and its handler pushes a login page
 * onto the navigation stack.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ZenteTo.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterSuccessPage : ContentPage
    {
        public RegisterSuccessPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
        }

        /// <summary>
        /// Each call pushes a separate new LoginPage instance.
        /// </summary>
        private async void RouteToLogin(object sender, EventArgs e) =>
             await Navigation.PushAsync(new LoginPage());
    }
}
