using System.Windows.Input;
using System.Threading.Tasks;
using ZenteTo.Utils;
using ZenteTo.Models;
using Xamarin.Forms;
using ZenteTo.Popups;
using Rg.Plugins.Popup.Services;

namespace ZenteTo.ViewModels
{
    /// <summary>
    /// The card payment page's billing country: SelectedCountry starts on Ethiopia and the popup
    /// opened by ShowPopupCommand replaces it.
    /// </summary>
    public class CreditCardPageViewModel : BaseViewModel
    {
        public CreditCardPageViewModel()
        {
            // The billing country starts on this country, looked up by its name.
            SelectedCountry = CountryUtils.GetCountryModelByName("Ethiopia");
            ShowPopupCommand = new Command(async _ => await ExecuteShowPopupCommand());
            CountrySelectedCommand = new Command(picked => SelectedCountry = picked as CountryModel);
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
    }
}
