/*
 * Runs a three-step form that collects a family member's basic details, address and illness
 * details, then sends them through ApiServices to register the member under the stored user id.
 * The steps are layouts switched by visibility: basic, then address, then illness, with back
 * buttons reversing each move. Focus handlers tint each field's frame and slide its placeholder
 * label up by GetPlaceholderDistance, or back down when the field is left empty. The date of birth
 * comes back from a DateSelector popup through a MessagingCenter subscription made in the
 * constructor. The relation is held in one shared field that either the list or the free-text
 * entry can set.
 */
using ZenteTo.Models;
using ZenteTo.Services;
using ZenteTo.Views.Templates;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.SponserDependant
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddFamilyMemberPage : ContentPage
    {
        /// <summary>
        /// One service instance per page, used only by btnFinishRegistration to send the finished
        /// form.
        /// </summary>
        ApiServices _apiServices = new ApiServices();
        /// <summary>
        /// Fixed relation choices bound to RelationsView, filled once by setRelations during
        /// construction.
        /// </summary>
        public ObservableCollection<Relation> Relations = new ObservableCollection<Relation>();
        /// <summary>
        /// Relation sent on registration; OnRelationSelected and RelationEntryChanged both write
        /// it, so the later action wins, and it stays empty if neither runs.
        /// </summary>
        string relation = "";
        public AddFamilyMemberPage()
        {
            // Must run before setRelations and the subscription, because both use named controls
            // created from XAML.
            InitializeComponent();
            setRelations();
            setDOBmsg();
        }
        private async void setDOBmsg()
        {
            // The page stays subscribed to "bd" messages from a DateSelector; the string becomes
            // the label text that btnFinishRegistration later parses with DateTime.Parse.
            MessagingCenter.Subscribe<DateSelector, string>(this, "bd", async (sender, arg) =>
            {
                lblDateOfBirth.Text = arg;
                if (!string.IsNullOrEmpty(lblDateOfBirth.Text))
                {
                    var localControl = DateOfBirthPlaceHolderLabel;
                    double distance = GetPlaceholderDistance(localControl);
                    await localControl.TranslateTo(0, -distance, 250, null);
                }
                else
                {
                    await DateOfBirthPlaceHolderLabel.TranslateTo(0, 0, 250, null);
                }
            });
        }

        public void setRelations()
        {
            Relations.Add(new Relation() { Name = "Son" });
            Relations.Add(new Relation() { Name = "Daughter" });
            Relations.Add(new Relation() { Name = "Father" });
            Relations.Add(new Relation() { Name = "Mother" });
            Relations.Add(new Relation() { Name = "Grand Father" });
            Relations.Add(new Relation() { Name = "Grand Mother" });
            Relations.Add(new Relation() { Name = "Brother" });
            Relations.Add(new Relation() { Name = "Sister" });
            RelationsView.ItemsSource = Relations;
        }
        #region EntryFocusAndEvents
        void FNEntryFocused(object sender, FocusEventArgs e)
        {
        }
        /// <summary>
        /// The country code label is shown on focus so the placeholder can move up beside it.
        /// </summary>
        private async void TextBox_Focused(object sender, FocusEventArgs e)
        {
            CountryCodeLabel.IsVisible = true;
            EntryFrame.BorderColor = Color.FromHex("#61a2f7");
            PlaceHolderLabel.TextColor = Color.FromHex("#61a2f7");
            await TranslateLabelToTitle();
        }

        private async void TextBox_Unfocused(object sender, FocusEventArgs e)
        {
            // Once digits are typed the code label stays visible, so it hides only when the entry
            // is left empty.
            if (string.IsNullOrEmpty(PhoneNumberEntry.Text))
            {
                CountryCodeLabel.IsVisible = false;
            }
            EntryFrame.BorderColor = Color.LightGray;
            PlaceHolderLabel.TextColor = Color.Gray;
            await TranslateLabelToPlaceHolder();
        }

        /// <summary>
        /// The label moves only when the entry is empty, because with text present it is already
        /// raised.
        /// </summary>
        async Task TranslateLabelToTitle()
        {
            if (string.IsNullOrEmpty(PhoneNumberEntry.Text))
            {
                var localControl = PlaceHolderLabel;
                double distance = GetPlaceholderDistance(localControl);
                await localControl.TranslateTo(0, -distance, 250, null);
            }
        }

        async Task TranslateLabelToPlaceHolder()
        {
            if (string.IsNullOrEmpty(PhoneNumberEntry.Text))
            {
                await PlaceHolderLabel.TranslateTo(0, 0, 250, null);
            }
        }
        /// <summary>
        /// The lift equals the label's rendered height plus 10 on every platform except iOS, where
        /// it adds 0; a label 20 units high rises 30 on Android and 20 on iOS.
        /// </summary>
        double GetPlaceholderDistance(Label control)
        {
            double distance = 0;
            if (Device.RuntimePlatform == "iOS")
            {
                distance = 0; ;
            }
            else
            {
                distance = 10;
            }
            distance = control.Height + distance;
            return distance;
        }

        private async void GdPicker_UnFocused(object sender, FocusEventArgs e)
        {
            GenderFrame.BorderColor = Color.LightGray;
            GenderPlaceHolderLabel.TextColor = Color.Gray;
            // SelectedIndex of -1 means no choice, so a chosen gender keeps its placeholder raised
            // after focus is lost.
            if (GenderPicker.SelectedIndex == -1)
            {

                await GenderPlaceHolderLabel.TranslateTo(0, 0, 250, null);
            }
        }

        /// <summary>
        /// The highlight set here stays until GdPicker_UnFocused resets the colours.
        /// </summary>
        private async void GdPicker_IndexChanged(object sender, EventArgs e)
        {
            GenderFrame.BorderColor = Color.FromHex("#61a2f7");
            GenderPlaceHolderLabel.TextColor = Color.FromHex("#61a2f7");
            if (GenderPicker.SelectedIndex != -1)
            {
                var localControl = GenderPlaceHolderLabel;
                double distance = GetPlaceholderDistance(localControl);
                await GenderPlaceHolderLabel.TranslateTo(0, -distance, 250, null);
            }
        }
        void OnRelationSelected(object sender, SelectionChangedEventArgs e)
        {
            // CurrentSelection is empty when RelationEntryChanged clears SelectedItem, so
            // FirstOrDefault gives null and the typed relation is kept.
            var selectedRelation = e.CurrentSelection.FirstOrDefault() as Relation;
            if (selectedRelation != null)
            {
                relation = selectedRelation.Name;
                // Clearing the entry fires RelationEntryChanged with empty text, which its guard
                // ignores, so the list choice stands.
                EntryRelation.Text = "";
            }
        }
        void RelationEntryChanged(object sender, TextChangedEventArgs e)
        {
            // Typed text overrides the list. Erasing the text entirely leaves the previous
            // relation value in place.
            if (!string.IsNullOrEmpty(EntryRelation.Text))
            {
                RelationsView.SelectedItem = null;
                relation = EntryRelation.Text;
            }
        }
        #endregion
        #region Basic Info
        /// <summary>
        /// Gate between the first and second steps: first name, last name, gender and date of birth
        /// must all be filled, or ErrorLabel shows and the step stays. These are the form's only
        /// checks, and btnFinishRegistration relies on them to read SelectedItem and parse the
        /// date.
        /// </summary>
        private void btnBasicNext(object sender, EventArgs e)
        {
            bool requiredFieldsFilled = true;

            if (string.IsNullOrEmpty(FirstName.Text))
            {
                requiredFieldsFilled = false;
            }
            if (string.IsNullOrEmpty(FirstName.Text))
            {
                requiredFieldsFilled = false;
            }
            if (string.IsNullOrEmpty(LastName.Text))
            {
                requiredFieldsFilled = false;
            }
            if (GenderPicker.SelectedIndex == -1)
            {
                requiredFieldsFilled = false;
            }
            if (string.IsNullOrEmpty(lblDateOfBirth.Text))
            {
                requiredFieldsFilled = false;
            }
            if (requiredFieldsFilled)
            {
                ErrorLabel.IsVisible = false;
                BasicInfoLayout.IsVisible = false;
                AddressLayout.IsVisible = true;
            }
            else
            {
                ErrorLabel.IsVisible = true;
            }
        }
        #endregion
        #region Address
        private void btnBackAddress(object sender, EventArgs e)
        {
            AddressLayout.IsVisible = false;
            BasicInfoLayout.IsVisible = true;
        }
        private async void Allergies_Focused(object sender, FocusEventArgs e)
        {
            AllergiesFrame.BorderColor = Color.FromHex("#61a2f7");
            AllergiesPlaceholder.TextColor = Color.FromHex("#61a2f7");
            if (string.IsNullOrEmpty(Allergies.Text))
            {
                var localControl = AllergiesPlaceholder;
                double distance = GetPlaceholderDistance(localControl);
                await AllergiesPlaceholder.TranslateTo(0, -distance, 250, null);
            }
        }

        private async void Allergies_Unfocused(object sender, FocusEventArgs e)
        {
            AllergiesFrame.BorderColor = Color.LightGray;
            AllergiesPlaceholder.TextColor = Color.Gray;
            if (string.IsNullOrEmpty(Allergies.Text))
            {
                await AllergiesPlaceholder.TranslateTo(0, 0, 250, null);
            }
        }
        /// <summary>
        /// No checks here, so Region, Zone, Woreda and HouseNumber may be sent empty or null.
        /// </summary>
        private void btnNextAddress(object sender, EventArgs e)
        {
            AddressLayout.IsVisible = false;
            IllnessLayout.IsVisible = true;
        }
        private void Select_BirthDate(object sender, EventArgs e)
        {
            // The chosen date comes back through the "bd" subscription in setDOBmsg, not as a
            // result of this call.
            Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new DateSelector(), true);
        }
        #endregion
        #region Illness
        private void btnBackIllness(object sender, EventArgs e)
        {
            IllnessLayout.IsVisible = false;
            AddressLayout.IsVisible = true;
        }
        private async void btnFinishRegistration(object sender, EventArgs e)
        {
            // SecureStorage returns null when no value is stored, in which case PatientUserId is
            // sent as null.
            string userId = await SecureStorage.GetAsync("UserId");

            // Allergies and ChronicIllness are optional, and relation may still be an empty
            // string.
            FamilyMember familymember = new FamilyMember()
            {
                PatientUserId = userId,
                FirstName = FirstName.Text,
                LastName = LastName.Text,
                Gender = GenderPicker.SelectedItem.ToString(),
                DateOfBirth = DateTime.Parse(lblDateOfBirth.Text),
                Region = Region.Text,
                Zone = Zone.Text,
                Woreda = Woreda.Text,
                HouseNumber = HouseNumber.Text,
                Allergies = Allergies.Text,
                ChronicIllness = ChronicIllness.Text,
                Relation = relation,
            };
            // An empty entry sends null instead of a bare prefix; otherwise the prefix is joined
            // to the digits, so typing 911 sends "+251-911".
            if (!string.IsNullOrEmpty(PhoneNumberEntry.Text))
            {
                familymember.PhoneNumber = "+251-" + PhoneNumberEntry.Text;
            }
            else
            {
                familymember.PhoneNumber = null;
            }

            // The waiting popup covers the whole API call and is closed before the outcome is
            // shown.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new WaitingPopup("Registering family member ..."));
            var status = await _apiServices.RegisterFamilyMember(familymember);
            
            try
            {
                // Errors while closing popups are swallowed so that the outcome alert still
                // appears.
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync();
            }
            catch { }
            if (status)
            {
                await DisplayAlert("", "Family Member Registered Successfully.", "Ok");
                // On success the page is left; on failure it stays with the entered data so the
                // user can retry.
                await Navigation.PopAsync();
            }
            else
            {
                await DisplayAlert("", "Family Member Registration Failed. Please Try again.", "Ok");
            }
        }
        /// <summary>
        /// Uses the same floating-label pattern as the Allergies handlers, applied to the chronic
        /// illness field.
        /// </summary>
        private async void Chronic_Focused(object sender, FocusEventArgs e)
        {
            ChronicIllnessFrame.BorderColor = Color.FromHex("#61a2f7");
            ChronicIllnessPlaceholder.TextColor = Color.FromHex("#61a2f7");
            if (string.IsNullOrEmpty(ChronicIllness.Text))
            {
                var localControl = ChronicIllnessPlaceholder;
                double distance = GetPlaceholderDistance(localControl);
                await ChronicIllnessPlaceholder.TranslateTo(0, -distance, 250, null);
            }
        }

        private async void Chronic_Unfocused(object sender, FocusEventArgs e)
        {
            ChronicIllnessFrame.BorderColor = Color.LightGray;
            ChronicIllnessPlaceholder.TextColor = Color.Gray;
            if (string.IsNullOrEmpty(ChronicIllness.Text))
            {
                await ChronicIllnessPlaceholder.TranslateTo(0, 0, 250, null);
            }
        }
        #endregion
        /// <summary>
        /// Leaves the page at any step without sending anything; entered data is discarded.
        /// </summary>
        private async void ClosePage(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
