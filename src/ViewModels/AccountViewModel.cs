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
    /// The account page's country choice: SelectedCountry starts on the stored country and the popup
    /// opened by ShowPopupCommand replaces it.
    /// </summary>
    public class AccountViewModel : BaseViewModel
    {
        public AccountViewModel(string country)
        {
            // The picker starts on the patient's own country, looked up by its name.
            SelectedCountry = CountryUtils.GetCountryModelByName(country);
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
