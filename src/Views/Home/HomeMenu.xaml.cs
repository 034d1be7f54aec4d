using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Home
{
    /// <summary>
    /// The Shell's Home item: tabs for the dashboard, services, notifications and wallet. The
    /// selected tab index is kept in Preferences "tabindex" for App.DoBack, which sends "tabreset"
    /// to return to the first tab.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeMenu : TabbedPage
    {
        public HomeMenu()
        {
            InitializeComponent();
            MessagingCenter.Subscribe<App, string>(this, "tabreset", (sender, arg) =>
            {
                CurrentPage = Children[0];
            });
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Closes the "Loading ..." popup that sign-in leaves open.
            await PopupNavigation.Instance.PopAllAsync();
        }

        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            Preferences.Set("tabindex", Children.IndexOf(CurrentPage));
        }
    }
}
