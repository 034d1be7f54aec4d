/*
 * Serves as the app's root shell and reacts to three things. When connectivity changes, it shows
 * or removes a ConnectionDropped page. On Android, after the first navigation, it briefly opens
 * and closes the flyout each time CurrentItem changes. On logout, it clears stored data, stops the
 * hub and replaces the shell with a login page.
 */
using ZenteTo.Services;
using ZenteTo.Views.Account;
using ZenteTo.Views.Home;
using ZenteTo.Views.Menus;
using ZenteTo.Views.SponserDependant;
using ZenteTo.Views.Services;
using ZenteTo.Views.Templates;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell : Shell
    {
        /// <summary>
        /// Stays true until the first OnNavigated, so the initial CurrentItem assignment does not
        /// trigger the flyout flicker.
        /// </summary>
        private bool startUp = true;
        public AppShell()
        {
            InitializeComponent();
            // The subscription is removed only in OnLogoutClicked.
            Connectivity.ConnectivityChanged += ConnectivityChangeHandler;
            BindingContext = this;
        }

        private async void ConnectivityChangeHandler(object sender, ConnectivityChangedEventArgs e)
        {

            try
            {
                // Any state other than full Internet access, including local or constrained
                // access, counts as a dropped connection.
                if (e.NetworkAccess != NetworkAccess.Internet)
                {
                    await Navigation.PushAsync(new ConnectionDropped());
                }
                else if (Navigation.NavigationStack.LastOrDefault() is ConnectionDropped)
                {
                    // Runs when internet access returns and pops only the notice page pushed
                    // above; exceptions are swallowed.
                    await Navigation.PopAsync();
                }
            }
            catch { }

        }

        protected override void OnNavigated(ShellNavigatedEventArgs args)
        {
            base.OnNavigated(args);
            startUp = false;
        }

        protected override async void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // The flyout is shown and then hidden 300 ms later.
            if (!startUp && propertyName.Equals("CurrentItem") && Device.RuntimePlatform == Device.Android)
            {
                FlyoutIsPresented = true;
                await Task.Delay(300);
                FlyoutIsPresented = false;
            }

        }

        private async void OnLogoutClicked(object sender, EventArgs e)
        {
            Application.Current.Properties.Clear();
            Preferences.Clear();
            SecureStorage.RemoveAll();
            // Detached before MainPage is replaced, so connectivity events no longer reach this
            // shell instance.
            Connectivity.ConnectivityChanged -= ConnectivityChangeHandler;
            await HubService.StopHub();
            Application.Current.MainPage = new NavigationPage(new LoginPage());
        }
    }
}
