/*
 * Opens the device's maps app with transit directions to a fixed coordinate using
 * Xamarin.Essentials when the page's button handler runs. Any failure to launch becomes an alert
 * instead of an exception.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Test
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapEssentialsTest : ContentPage
    {
        public MapEssentialsTest()
        {
            InitializeComponent();
        }

        public async Task NavigateToBuilding25()
        {
            var location = new Location(47.645160, -122.1306032);
            var options = new MapLaunchOptions { NavigationMode = NavigationMode.Transit };

            try
            {
                await Map.OpenAsync(location, options);
            }
            catch (Exception)
            {
                await DisplayAlert("", "Unable to open the directions in your maps app.", "Ok");
            }
        }

        /// <summary>
        /// Async void is required for an event handler signature, so it awaits the navigation task
        /// here.
        /// </summary>
        private async void StartNavigation(object sender, EventArgs e)
        {
            await NavigateToBuilding25();
        }
    }
}
