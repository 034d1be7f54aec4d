/*
 * Tracks the country chosen during registration, starting from Ethiopia, and lets a popup change
 * it. The popup is seeded with the current country and given this view model's selection command,
 * so picking a country there updates SelectedCountry through SetProperty.
 */
using System.Windows.Input;
using System.Threading.Tasks;
using ZenteTo.Utils;
using ZenteTo.Models;
using Xamarin.Forms;
using ZenteTo.Popups;
using Rg.Plugins.Popup.Services;
namespace ZenteTo.ViewModels
{
    public class RegistrationViewModel : BaseViewModel
    {
        public RegistrationViewModel()
        {
            SelectedCountry = CountryUtils.GetCountryModelByName("Ethiopia");
            ShowPopupCommand = new Command(async _ => await ExecuteShowPopupCommand());
            CountrySelectedCommand = new Command(country =>
            {
                // The parameter is cast with as, so any value that is not a CountryModel reaches
                // the handler as null and becomes the selection.
                ExecuteCountrySelectedCommand(country as CountryModel);
            });
        }

        CountryModel _selectedCountry;
        public CountryModel SelectedCountry
        {
            get => _selectedCountry;
            set => SetProperty(ref _selectedCountry, value);
        }

        public ICommand ShowPopupCommand { get; }
        public ICommand CountrySelectedCommand { get; }

        Task ExecuteShowPopupCommand()
        {
            var popup = new ChooseCountryPopup(SelectedCountry)
            {
                CountrySelectedCommand = CountrySelectedCommand
            };
            return PopupNavigation.Instance.PushAsync(popup);
        }

        void ExecuteCountrySelectedCommand(CountryModel country)
        {
            SelectedCountry = country;
        }
    }
}
