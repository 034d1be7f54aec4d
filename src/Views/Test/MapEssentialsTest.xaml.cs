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
            // Asks the map app for public-transit directions rather than only showing the point.
            var options = new MapLaunchOptions { NavigationMode = NavigationMode.Transit };

            await Map.OpenAsync(location, options);
        }

        private void StartNavigation(object sender, EventArgs e)
        {
            // The task is not awaited, so an exception from Map.OpenAsync goes unobserved.
            NavigateToBuilding25();
        }
    }
}
