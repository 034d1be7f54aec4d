/*
 * Edits an existing family member in three steps (basic info, then address, then illness),
 * switching between steps by toggling the visibility of three layouts. The constructor loads the
 * member's saved values into the basic-info controls. Address and illness controls are filled only
 * the first time their step is shown, guarded by two flags. Each field's placeholder label floats
 * above its entry through translations whose height comes from GetPlaceholderDistance. The date of
 * birth arrives from a DateSelector popup through a MessagingCenter subscription. On finish, the
 * control values are written back onto the same FamilyMember and sent with
 * ApiServices.UpdateFamilyMember while a waiting popup is shown.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ZenteTo.Models;
using ZenteTo.Services;
using ZenteTo.Views.Templates;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.SponserDependant
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditFamilyMemberPage : ContentPage
    {
        #region fields
        /// <summary>
        /// Used only by btnFinishUpdate for the update call.
        /// </summary>
        ApiServices _apiServices = new ApiServices();
        /// <summary>
        /// The caller's own instance, not a copy; btnFinishUpdate overwrites its properties before
        /// the update call, and those changes remain whether or not the call succeeds.
        /// </summary>
        FamilyMember familyMember;
        /// <summary>
        /// Fixed choices for RelationsView, filled once by setRelations from the constructor.
        /// </summary>
        public ObservableCollection<Relation> Relations = new ObservableCollection<Relation>();
        /// <summary>
        /// The relation that will be saved. It starts as the member's saved relation and afterwards
        /// holds whichever came last: a tapped list item or non-empty text typed in EntryRelation.
        /// </summary>
        string relation = "";
        /// <summary>
        /// Each flag is set the first time its step is shown, so the saved values are copied into
        /// those controls only once.
        /// </summary>
        bool addressFilled, illnessFilled;
        #endregion

        #region constructor
        /// <summary>
        /// PopulateData is async void and is not awaited, so the constructor returns before the
        /// basic fields are filled.
        /// </summary>
        public EditFamilyMemberPage(FamilyMember selectedFM)
        {
            InitializeComponent();
            familyMember = selectedFM;
            relation = familyMember.Relation;
            setRelations();
            setDOBmsg();
            PopulateData();
        }
        #endregion

        #region methods

        /// <summary>
        /// GetPlaceholderDistance reads a label's Height, which Xamarin.Forms leaves at -1 until
        /// layout, and the 100 ms wait comes before any of those reads. Each field then gets its
        /// saved text and its label is raised or lowered. The translate calls are not awaited, so
        /// the label animations run together.
        /// </summary>
        public async void PopulateData()
        {
            await Task.Delay(100);
            FirstName.Text = familyMember.FirstName;
            if (!string.IsNullOrEmpty(FirstName.Text))
            {
                TranslateLabelToTitle(FNPlaceholderLabel);
            }
            else
            {
                TranslateLabelToPlaceHolder(FNPlaceholderLabel);
            }

            LastName.Text = familyMember.LastName;
            if (!string.IsNullOrEmpty(LastName.Text))
            {
                TranslateLabelToTitle(LNPlaceholderLabel);
            }
            else
            {
                TranslateLabelToPlaceHolder(LNPlaceholderLabel);
            }

            try
            {
                // btnFinishUpdate saves numbers as the "+251-" prefix followed by the local part,
                // so "+251-911223344" splits into two parts and index 1 gives "911223344". A value
                // with no dash gives a one-element array, index 1 throws, and the catch shows the
                // whole value. A null number throws inside Split and the entry is left null.
                PhoneNumberEntry.Text = familyMember.PhoneNumber.Split('-')[1];
            }
            catch
            {
                PhoneNumberEntry.Text = familyMember.PhoneNumber;
            }
            if (!string.IsNullOrEmpty(PhoneNumberEntry.Text))
            {
                // Both phone handlers ignore their arguments, so they can be called with nulls.
                // Focused raises the label and shows the country-code label. Unfocused then
                // restores the idle colours and, for an empty entry, hides the prefix and lowers
                // the label again.
                PhoneNumber_Focused(null, null);
            }
            PhoneNumber_Unfocused(null, null);

            // Any saved gender other than exactly "Female", including null, selects index 0.
            GenderPicker.SelectedIndex = 0;
            if (familyMember.Gender == "Female")
            {
                GenderPicker.SelectedIndex = 1;
            }

            // btnFinishUpdate reads this text back with DateTime.Parse, so this
            // month-abbreviation, two-digit day, four-digit year format must stay one that Parse
            // accepts.
            lblDateOfBirth.Text = familyMember.DateOfBirth.ToString("MMM dd yyyy");
            if (!string.IsNullOrEmpty(lblDateOfBirth.Text))
            {
                TranslateLabelToTitle(DateOfBirthPlaceHolderLabel);
            }
            else
            {
                TranslateLabelToPlaceHolder(DateOfBirthPlaceHolderLabel);
            }

            EntryRelation.Text = familyMember.Relation;
            if (!string.IsNullOrEmpty(EntryRelation.Text))
            {
                TranslateLabelToTitle(RelationPlaceholderLabel);
            }
            else
            {
                TranslateLabelToPlaceHolder(RelationPlaceholderLabel);
            }
        }
        /// <summary>
        /// Same fill-and-float pattern as PopulateData, for the illness fields. btnNextAddress
        /// calls it once.
        /// </summary>
        public async void setIllness()
        {
            await Task.Delay(100);
            Allergies.Text = familyMember.Allergies;
            if (!string.IsNullOrEmpty(Allergies.Text))
            {
                TranslateLabelToTitle(AllergiesPlaceholder);
            }
            else
            {
                TranslateLabelToPlaceHolder(AllergiesPlaceholder);
            }

            ChronicIllness.Text = familyMember.ChronicIllness;
            if (!string.IsNullOrEmpty(ChronicIllness.Text))
            {
                TranslateLabelToTitle(ChronicIllnessPlaceholder);
            }
            else
            {
                TranslateLabelToPlaceHolder(ChronicIllnessPlaceholder);
            }
        }
        /// <summary>
        /// Same pattern for the four address fields. btnBasicNext calls it once.
        /// </summary>
        public async void setAddressInfo()
        {
            await Task.Delay(100);
            Region.Text = familyMember.Region;
            if(!string.IsNullOrEmpty(Region.Text))
            {
                TranslateLabelToTitle(RegionPlaceholderLabel);
            }
            else
            {
                TranslateLabelToPlaceHolder(RegionPlaceholderLabel);
            }

            Zone.Text = familyMember.Zone;
            if (!string.IsNullOrEmpty(Zone.Text))
            {
                TranslateLabelToTitle(ZonePlaceholderLabel);
            }
            else
            {
                TranslateLabelToPlaceHolder(ZonePlaceholderLabel);
            }

            Woreda.Text = familyMember.Woreda;
            if(!string.IsNullOrEmpty(Woreda.Text))
            {
                TranslateLabelToTitle(WoredaPlaceholderLabel);
            }
            else
            {
                TranslateLabelToPlaceHolder(WoredaPlaceholderLabel);
            }

            HouseNumber.Text = familyMember.HouseNumber;
            if (!string.IsNullOrEmpty(HouseNumber.Text))
            {
                TranslateLabelToTitle(HouseNumberPlaceholderLabel);
            }
            else
            {
                TranslateLabelToPlaceHolder(HouseNumberPlaceholderLabel);
            }
        }

        /// <summary>
        /// A negative Y moves the label upward by its own height plus the platform offset, over 250
        /// ms.
        /// </summary>
        private async Task TranslateLabelToTitle(Label placeHolder)
        {
            var distance = GetPlaceholderDistance(placeHolder);
            await placeHolder.TranslateTo(0, -distance, 250);
        }

        /// <summary>
        /// Callers use this for an empty field; a label that was raised moves back down over it.
        /// </summary>
        private async Task TranslateLabelToPlaceHolder(Label placeHolder)
        {
            // A label already resting at 0 is left alone, so no animation runs.
            if (placeHolder.TranslationY != 0)
            {
                await placeHolder.TranslateTo(0, 0, 250);
            }
        }

        /// <summary>
        /// The DateSelector popup sends the chosen date as text under "bd". That text is shown as
        /// is and parsed later in btnFinishUpdate, so the sender's format must be one
        /// DateTime.Parse can read.
        /// </summary>
        private void setDOBmsg()
        {
            MessagingCenter.Subscribe<DateSelector, string>(this, "bd", async (sender, arg) =>
            {
                lblDateOfBirth.Text = arg;
                if (!string.IsNullOrEmpty(lblDateOfBirth.Text))
                {
                    var targetLabel = DateOfBirthPlaceHolderLabel;
                    var distance = GetPlaceholderDistance(targetLabel);
                    await targetLabel.TranslateTo(0, -distance, 250);
                }
                else
                {
                    // An empty message lowers the label back over the field.
                    await DateOfBirthPlaceHolderLabel.TranslateTo(0, 0, 250);
                }
            });
        }
        /// <summary>
        /// Appends eight entries on each call; a second call would list each one twice.
        /// </summary>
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
        private void FNEntryFocused(object sender, FocusEventArgs e)
        {

        }
        /// <summary>
        /// Raises the label even when text is present; PopulateData relies on this to float the
        /// label for a saved number.
        /// </summary>
        private async void PhoneNumber_Focused(object sender, FocusEventArgs e)
        {
            CountryCodeLabel.IsVisible = true;
            PhoneNumberFrame.BorderColor = Color.FromHex("#61a2f7");
            PhoneNumberPlaceHolderLabel.TextColor = Color.FromHex("#61a2f7");

            var targetLabel = PhoneNumberPlaceHolderLabel;
            var distance = GetPlaceholderDistance(targetLabel);
            await targetLabel.TranslateTo(0, -distance, 250);
        }

        /// <summary>
        /// When the entry has text, the label stays raised and the prefix stays visible.
        /// </summary>
        private async void PhoneNumber_Unfocused(object sender, FocusEventArgs e)
        {
            PhoneNumberFrame.BorderColor = Color.LightGray;
            PhoneNumberPlaceHolderLabel.TextColor = Color.Gray;
            if (string.IsNullOrEmpty(PhoneNumberEntry.Text))
            {
                CountryCodeLabel.IsVisible = false;
                await PhoneNumberPlaceHolderLabel.TranslateTo(0, 0, 250);
            }
        }

        /// <summary>
        /// The label's height plus 10 on non-iOS platforms, or plus 0 on iOS. A 20-unit label
        /// therefore moves 30 on Android and 20 on iOS.
        /// </summary>
        private double GetPlaceholderDistance(Label control)
        {
            double distance = 0;
            if (Device.RuntimePlatform == "iOS")
            {
                distance = 0;
            }
            else
            {
                distance = 10;
            }
            distance = control.Height + distance;

            return distance;
        }

        /// <summary>
        /// The label drops back only while nothing is selected.
        /// </summary>
        private async void GdPicker_UnFocused(object sender, FocusEventArgs e)
        {
            GenderFrame.BorderColor = Color.LightGray;
            GenderPlaceHolderLabel.TextColor = Color.Gray;
            if (GenderPicker.SelectedIndex == -1)
            {
                await GenderPlaceHolderLabel.TranslateTo(0, 0, 250);
            }
        }

        private async void GdPicker_IndexChanged(object sender, EventArgs e)
        {
            if (GenderPicker.SelectedIndex != -1)
            {
                var targetLabel = GenderPlaceHolderLabel;
                var distance = GetPlaceholderDistance(targetLabel);
                await GenderPlaceHolderLabel.TranslateTo(0, -distance, 250);
            }
        }

        /// <summary>
        /// Clearing EntryRelation fires RelationEntryChanged with empty text, which that handler
        /// ignores, so the tapped name stays in relation.
        /// </summary>
        private void OnRelationSelected(object sender, SelectionChangedEventArgs e)
        {
            var item = e.CurrentSelection.FirstOrDefault() as Relation;

            if (item != null)
            {
                relation = item.Name;
                EntryRelation.Text = "";
            }
        }
        /// <summary>
        /// Clearing the list selection fires OnRelationSelected with an empty selection, where
        /// FirstOrDefault gives null and nothing changes. Emptying the entry keeps relation at its
        /// last value.
        /// </summary>
        private void RelationEntryChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(EntryRelation.Text))
            {
                RelationsView.SelectedItem = null;
                relation = EntryRelation.Text;
            }
        }
        private void btnBasicNext(object sender, EventArgs e)
        {
            // True means all required fields are filled. First name, last name,
            // gender and date of birth must be set before moving to the address step.
            bool requiredFieldsFilled = true;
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
                // Address fields are filled from the saved member the first time this step is
                // entered, so edits made on it survive going back and forward again.
                // btnNextAddress does the same for the illness fields.
                if (!addressFilled)
                {
                    addressFilled = true;
                    setAddressInfo();
                }
            }
            else
            {
                // The error label stays visible until a later attempt passes the checks; phone and
                // relation are not checked.
                ErrorLabel.IsVisible = true;
            }
        }
        /// <summary>
        /// The layouts are only hidden, so entered values stay in their controls when the user
        /// moves between steps.
        /// </summary>
        private void btnBackAddress(object sender, EventArgs e)
        {
            AddressLayout.IsVisible = false;
            BasicInfoLayout.IsVisible = true;
        }
        /// <summary>
        /// Raises the label whether or not text is present.
        /// </summary>
        private async void Allergies_Focused(object sender, FocusEventArgs e)
        {
            AllergiesFrame.BorderColor = Color.FromHex("#61a2f7");
            AllergiesPlaceholder.TextColor = Color.FromHex("#61a2f7");

            var targetLabel = AllergiesPlaceholder;
            var distance = GetPlaceholderDistance(targetLabel);
            await targetLabel.TranslateTo(0, -distance, 250);
        }

        private async void Allergies_Unfocused(object sender, FocusEventArgs e)
        {
            AllergiesFrame.BorderColor = Color.LightGray;
            AllergiesPlaceholder.TextColor = Color.Gray;
            if (string.IsNullOrEmpty(Allergies.Text))
            {
                await AllergiesPlaceholder.TranslateTo(0, 0, 250);
            }
        }
        /// <summary>
        /// The address fields are not checked before moving on.
        /// </summary>
        private void btnNextAddress(object sender, EventArgs e)
        {
            AddressLayout.IsVisible = false;
            IllnessLayout.IsVisible = true;
            if (!illnessFilled)
            {
                illnessFilled = true;
                setIllness();
            }
        }
        /// <summary>
        /// The chosen date comes back through the "bd" subscription from setDOBmsg, not from this
        /// call.
        /// </summary>
        private void Select_BirthDate(object sender, EventArgs e)
        {
            PopupNavigation.PushAsync(new DateSelector());
        }
        private void btnBackIllness(object sender, EventArgs e)
        {
            IllnessLayout.IsVisible = false;
            AddressLayout.IsVisible = true;
        }
        /// <summary>
        /// Every control value, including empty ones, overwrites the member's properties before the
        /// service call.
        /// </summary>
        private async void btnFinishUpdate(object sender, EventArgs e)
        {
            familyMember.FirstName = FirstName.Text;
            familyMember.LastName = LastName.Text;
            if (!string.IsNullOrEmpty(PhoneNumberEntry.Text))
            {
                // Saved with the prefix and dash so that PopulateData's Split gives back only the
                // local part on the next edit.
                familyMember.PhoneNumber = "+251-" + PhoneNumberEntry.Text;
            }
            else
            {
                familyMember.PhoneNumber = null;
            }
            // btnBasicNext only lets the flow leave the first step when a gender index is
            // selected.
            familyMember.Gender = GenderPicker.SelectedItem.ToString();
            // Text that DateTime.Parse cannot read throws here, before the waiting popup appears
            // or any request is made.
            familyMember.DateOfBirth = DateTime.Parse(lblDateOfBirth.Text);
            familyMember.Region = Region.Text;
            familyMember.Zone = Zone.Text;
            familyMember.Woreda = Woreda.Text;
            familyMember.HouseNumber = HouseNumber.Text;
            familyMember.Allergies = Allergies.Text;
            familyMember.ChronicIllness = ChronicIllness.Text;
            // Uses the relation field rather than EntryRelation.Text, so a tapped list item is
            // saved even though the entry was cleared.
            familyMember.Relation = relation;

            await PopupNavigation.Instance.PushAsync(new WaitingPopup("Updating family member information ..."));
            var status = await _apiServices.UpdateFamilyMember(familyMember);
            // Any exception from closing the popups is swallowed so that the result alert still
            // appears.
            try
            {
                await PopupNavigation.Instance.PopAllAsync();
            }
            catch
            {

            }

            if (status)
            {
                await DisplayAlert("", "Family Member Information Updated Successfully.", "Ok");
                // The page closes only on success; on failure it stays open with the same inputs,
                // so another attempt resends them.
                await Navigation.PopAsync();
            }
            else
            {
                await DisplayAlert("", "Family Member Information Update Failed. Please Try again.", "Ok");
            }

        }
        /// <summary>
        /// Raises the label whether or not text is present.
        /// </summary>
        private async void Chronic_Focused(object sender, FocusEventArgs e)
        {
            ChronicIllnessFrame.BorderColor = Color.FromHex("#61a2f7");
            ChronicIllnessPlaceholder.TextColor = Color.FromHex("#61a2f7");

            var targetLabel = ChronicIllnessPlaceholder;
            var distance = GetPlaceholderDistance(targetLabel);
            await targetLabel.TranslateTo(0, -distance, 250);
        }

        /// <summary>
        /// The label drops back only when the field is empty.
        /// </summary>
        private async void Chronic_Unfocused(object sender, FocusEventArgs e)
        {
            ChronicIllnessFrame.BorderColor = Color.LightGray;
            ChronicIllnessPlaceholder.TextColor = Color.Gray;
            if (string.IsNullOrEmpty(ChronicIllness.Text))
            {
                await ChronicIllnessPlaceholder.TranslateTo(0, 0, 250);
            }
        }

        /// <summary>
        /// Raises the label even with text present, whereas the last-name, relation and region
        /// handlers raise it only when their field is empty. A field with text already has its
        /// label raised from PopulateData or an earlier focus.
        /// </summary>
        private async void FNTextBox_Focused(object sender, FocusEventArgs e)
        {
            FNFrame.BorderColor = Color.FromHex("#61a2f7");
            FNPlaceholderLabel.TextColor = Color.FromHex("#61a2f7");

            var targetLabel = FNPlaceholderLabel;
            var distance = GetPlaceholderDistance(targetLabel);
            await targetLabel.TranslateTo(0, -distance, 250);
        }

        private async void FNTextBox_Unfocused(object sender, FocusEventArgs e)
        {
            FNFrame.BorderColor = Color.LightGray;
            FNPlaceholderLabel.TextColor = Color.Gray;
            if (string.IsNullOrEmpty(FirstName.Text))
            {
                await FNPlaceholderLabel.TranslateTo(0, 0, 250);
            }
        }

        /// <summary>
        /// The empty check avoids re-running the raise animation for a label that saved text
        /// already raised.
        /// </summary>
        private async void LNTextBox_Focused(object sender, FocusEventArgs e)
        {
            LNFrame.BorderColor = Color.FromHex("#61a2f7");
            LNPlaceholderLabel.TextColor = Color.FromHex("#61a2f7");
            if (string.IsNullOrEmpty(LastName.Text))
            {
                var targetLabel = LNPlaceholderLabel;
                var distance = GetPlaceholderDistance(targetLabel);
                await targetLabel.TranslateTo(0, -distance, 250);
            }
        }

        private async void LNTextBox_Unfocused(object sender, FocusEventArgs e)
        {
            LNFrame.BorderColor = Color.LightGray;
            LNPlaceholderLabel.TextColor = Color.Gray;
            if (string.IsNullOrEmpty(LastName.Text))
            {
                await LNPlaceholderLabel.TranslateTo(0, 0, 250);
            }
        }
        /// <summary>
        /// Same rule as last name; typing a relation or tapping a list item has no effect on this
        /// label.
        /// </summary>
        private async void RelationTextBox_Focused(object sender, FocusEventArgs e)
        {
            RelationFrame.BorderColor = Color.FromHex("#61a2f7");
            RelationPlaceholderLabel.TextColor = Color.FromHex("#61a2f7");
            if (string.IsNullOrEmpty(EntryRelation.Text))
            {
                var targetLabel = RelationPlaceholderLabel;
                var distance = GetPlaceholderDistance(targetLabel);
                await targetLabel.TranslateTo(0, -distance, 250);
            }
        }

        private async void RelationTextBox_Unfocused(object sender, FocusEventArgs e)
        {
            RelationFrame.BorderColor = Color.LightGray;
            RelationPlaceholderLabel.TextColor = Color.Gray;
            if (string.IsNullOrEmpty(EntryRelation.Text))
            {
                await RelationPlaceholderLabel.TranslateTo(0, 0, 250);
            }
        }

        /// <summary>
        /// Same rule as last name, for the region field on the address step.
        /// </summary>
        private async void RegionTextBox_Focused(object sender, FocusEventArgs e)
        {
            RegionFrame.BorderColor = Color.FromHex("#61a2f7");
            RegionPlaceholderLabel.TextColor = Color.FromHex("#61a2f7");
            if (string.IsNullOrEmpty(Region.Text))
            {
                var targetLabel = RegionPlaceholderLabel;
                var distance = GetPlaceholderDistance(targetLabel);
                await targetLabel.TranslateTo(0, -distance, 250);
            }
        }

        private async void RegionTextBox_Unfocused(object sender, FocusEventArgs e)
        {
            RegionFrame.BorderColor = Color.LightGray;
            RegionPlaceholderLabel.TextColor = Color.Gray;
            if (string.IsNullOrEmpty(Region.Text))
            {
                await RegionPlaceholderLabel.TranslateTo(0, 0, 250);
            }
        }
        #endregion
    }
}
