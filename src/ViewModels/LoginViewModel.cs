/*
 * Holds the phone number and password typed on a login screen and exposes a login command that,
 * when run, rewrites the phone-number error text.
 */
using ReactiveUI.Validation.Contexts;
using System.ComponentModel;
using Xamarin.Forms;
namespace ZenteTo.ViewModels
{
    public class LoginViewModel : BaseViewModel,INotifyPropertyChanged
    {
        public string PhoneNumber { get; set; }
        public string Password { get; set; }
        public ValidationContext ValidationContext { get;} = new ValidationContext();

        public string PhoneNumberError { get; set; } = "Some Error here";
        public Command LoginCommand { get; }

        public LoginViewModel() {
            LoginCommand = new Command(OnLoginClicked);
        }

        void OnLoginClicked(object obj) { 
        
           PhoneNumberError = "PhoneNumber Error";

            // A null phone number counts as length zero, so null, empty and anything under 10
            // characters get the second error text; 10 or more keep the first.
            if ((PhoneNumber?.Length ?? 0) < 10)
            {
                Device.BeginInvokeOnMainThread(() => {

                    PhoneNumberError = "your text here";
                });

            }
        }
    }
}
