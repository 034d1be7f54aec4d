using ZenteTo.Utils;

namespace ZenteTo.ViewModels
{
    /// <summary>
    /// The account page's country choice: the same as registration's, starting on the stored country.
    /// </summary>
    public class AccountViewModel : RegistrationViewModel
    {
        public AccountViewModel(string country)
        {
            // The picker starts on the patient's own country, looked up by its name.
            SelectedCountry = CountryUtils.GetCountryModelByName(country);
        }
    }
}
