/*
 * Shows the home dashboard. The constructor fills a fixed list of six menu entries and starts
 * loading promotional banners without waiting for them. Banner image paths from the API are turned
 * into absolute URLs based on App.baseUrl before the carousel binds to them. Tapping a menu entry
 * pushes a page chosen by the entry's Id. The page also blocks the hardware back button and opens
 * the Shell flyout on request.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ZenteTo.Models;
using ZenteTo.Services;
using ZenteTo.Views.DashboardMenus;
using ZenteTo.Views.Services;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : ContentPage
    {
        ApiServices _apiServices = new ApiServices();
        public ObservableCollection<MainMenu> Menus = new ObservableCollection<MainMenu>();
        string baseURL = App.baseUrl;
        public ObservableCollection<AppointmentInfo> Appointments = new ObservableCollection<AppointmentInfo>();
        Dictionary<int, Dictionary<string, decimal>> yearlyExpenses = new Dictionary<int, Dictionary<string, decimal>>();

        public DashboardPage()
        {
            InitializeComponent();
            AddMenus();
            // setBanners is async void, so the constructor returns as soon as it reaches its first
            // await, and the carousel fills in later.
            setBanners();
            
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            // This runs every time the page reappears, including on return from a pushed page, so
            // the status bar colour is set again after another page has changed it.
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor((Color)Application.Current.Resources["PrimaryDarkColor"]);
        }

        public async void setBanners()
        {
            var promos = await _apiServices.GetPromos();
            if (promos != null)
            {
                bannersCarousel.IsVisible = true;
                // The banner frame starts collapsed (HeightRequest 0 in the XAML) until promotions arrive.
                bannerSection.HeightRequest = -1;
                // Each image path is rewritten in place. For example, "\img\p.png" becomes
                // "/img/p.png", then "img/p.png" once its first character is dropped, then baseURL
                // + "img/p.png". Items with a null ImageUrl are left unchanged.
                foreach (var item in promos)
                {
                    if (item.ImageUrl != null)
                    {
                        var url = item.ImageUrl;
                        url = url.Replace(@"\", @"/");
                        url = url.Remove(0, 1);
                        item.ImageUrl = baseURL + url;
                    }
                }
                bannersCarousel.ItemsSource = promos;
                return;
            }
            else
            {
                // When there are no promotions, the carousel is hidden and bannerSection keeps the
                // collapsed height it was given in the XAML.
                bannersCarousel.IsVisible = false;
            }
           
            
        }

        static Dictionary<string, decimal> months = new Dictionary<string, decimal>()
        {
            {"Jan", 0},
            {"Feb", 0},
            {"Mar", 0},
            {"Apr", 0},
            {"May", 0},
            {"Jun", 0},
            {"Jul", 0},
            {"Aug", 0},
            {"Sep", 0},
            {"Oct", 0},
            {"Nov", 0},
            {"Dec", 0}
        };


        private void AddMenus()
        {
            // The Id values here are the keys that MenuSelected branches on, so each Id must stay
            // in step with the page pushed for it there.
            Menus.Add(new MainMenu() { Id = 1, Icon = "gift.png", Title = "Wellness Packages", Description = "Get our inclinic Packages", PromoLabel = "30 off" });
            Menus.Add(new MainMenu() { Id = 2, Icon = "medicalpackage.png", Title = "Eldery Care", Description = "Get our home care packages.", PromoLabel = "30% off" });
            Menus.Add(new MainMenu() { Id = 3, Icon = "medical_icon.png", Title = "Medical Services", Description = "Get our single services", PromoLabel = "30% off" });
            Menus.Add(new MainMenu() { Id = 4, Icon = "people.png", Title = "Family members", Description = "Manage your family members", PromoLabel = "" });
            Menus.Add(new MainMenu() { Id = 5, Icon = "beneficiary.png", Title = "Beneficiary", Description = "Add user sponsered by you", PromoLabel = "" });
            Menus.Add(new MainMenu() { Id = 6, Icon = "calendar.png", Title = "Appointments", Description = "Check your appointments", PromoLabel = "" });

            listMenus.ItemsSource = Menus;
        }

        private async void MenuSelected(object sender, EventArgs e)
        {
            // The tapped Frame's BindingContext is the MainMenu item it displays, and that item
            // tells us which entry was chosen.
            var selectedMenu = (sender as Frame).BindingContext as MainMenu;

            if (selectedMenu != null)
            {
                var menuId = selectedMenu.Id;
                
                // An Id outside 1 to 6 matches no branch and nothing is pushed.
                if (menuId == 1)
                {
                    await Navigation.PushAsync(new WellnessPackagesPage());
                }
                else if (menuId == 2)
                {
                    await Navigation.PushAsync(new HomeCarePackagesPage());
                }
                else if (menuId == 3)
                {
                    await Navigation.PushAsync(new MedicalServiceCategoriesPage());
                }
                else if (menuId == 4)
                {
                    await Navigation.PushAsync(new FamilyMembersMenuPage());
                }
                else if (menuId == 5)
                {
                    await Navigation.PushAsync(new BeneficiariesPage());
                }
                else if (menuId == 6)
                {
                    await Navigation.PushAsync(new AppointmentMenuPage());
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so it cannot pop the dashboard.
            return true;
        }

        private void FlyOutOpener(object sender, EventArgs e)
        {
            // This lets a tap on a page control open the Shell's flyout menu.
            Shell.Current.FlyoutIsPresented = true;
        }
    }
}
