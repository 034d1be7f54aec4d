/*
 * Wires the page to a new EditFamilyMemberPageViewModel: error messages from the view model appear
 * in ErrorLabel, and validation failures move focus into the failing section. Tap handlers flip
 * two boolean flags on the view model's Patient.
 */
using ZenteTo.ViewModels.SponserDependant;
using System.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.SponserDependant
{
    public partial class EditFamilyMemberPage : ContentPage
    {
        /// <summary>
        /// InitializeComponent must run first, so that ErrorLabel and the named layouts and entries
        /// exist before any view model event reaches the handlers.
        /// </summary>
        public EditFamilyMemberPage()
        {
            InitializeComponent();
            BindingContext = new EditFamilyMemberPageViewModel();
            (BindingContext as EditFamilyMemberPageViewModel).Error += EditFamilyMemberPage_Error; ;
            (BindingContext as EditFamilyMemberPageViewModel).ValidationErrorObject += OnErorObject;
        }
        private void EditFamilyMemberPage_Error(string message, bool status)
        {
            ErrorLabel.Text = message;
        }
        /// <summary>
        /// Views are matched by reference against the three layouts; any other view leaves focus
        /// where it is.
        /// </summary>
        private void OnErorObject(View view)
        {
            Debug.WriteLine("we are listening to you errors");
            if (view == BasicInfoLayout)
            {
                FirstName.Focus();
            }
            else if (view == AddressLayout)
            {
                Region.Focus();
            }
            else if (view == IllnessLayout)
            {
                ChronicIllness.Focus();
            }
        }

        /// <summary>
        /// Fires only when the new text is exactly one character, such as the first letter typed
        /// into an empty entry.
        /// </summary>
        void TextChanged(System.Object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && e.NewTextValue.Length == 1)
                ((Entry)sender).Focus();
        }

        /// <summary>
        /// Each tap inverts the current value, so two taps restore it.
        /// </summary>
        private void OnToggleTapped(object sender, System.EventArgs e)
        {
            (BindingContext as EditFamilyMemberPageViewModel).Patient.IsBloodDonor = !(BindingContext as EditFamilyMemberPageViewModel).Patient.IsBloodDonor;
        }

        private void OnAnonymousToggleTapped(object sender, System.EventArgs e)
        {
           (BindingContext as EditFamilyMemberPageViewModel).Patient.IsAnonymousBlood = !(BindingContext as EditFamilyMemberPageViewModel).Patient.IsAnonymousBlood;
        }
    }
}
