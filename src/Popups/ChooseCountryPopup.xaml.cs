/*
 * Shows a popup list of countries from CountryUtils.GetCountries and hands the tapped one to
 * whoever set CountrySelectedCommand. The constructor fills the list and keeps the starting
 * country. OnAppearing scrolls to that country once the page is on screen. The selection handler
 * runs the command before popping the popup off the popup navigation stack.
 */
using System.Windows.Input;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenteTo.Utils;
using ZenteTo.Models;

namespace ZenteTo.Popups
{
    /// <summary>
    /// Lists the countries; picking one runs CountrySelectedCommand with that CountryModel and
    /// closes the popup.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseCountryPopup : PopupPage
    {
        readonly CountryModel currentCountry;

        public ICommand CountrySelectedCommand { get; set; }

        public ChooseCountryPopup(CountryModel country)
        {
            InitializeComponent();
            currentCountry = country;
            CountriesList.ItemsSource = CountryUtils.GetCountries();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The list opens at the country chosen so far.
            if (currentCountry != null)
                CountriesList.ScrollTo(currentCountry, ScrollToPosition.Center, false);
        }

        async void CountrySelected(object sender, SelectedItemChangedEventArgs e)
        {
            // A null selection or an item that is not a CountryModel fails the pattern and returns
            // at once.
            if (!(e.SelectedItem is CountryModel country))
                return;

            CountrySelectedCommand?.Execute(country);
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
