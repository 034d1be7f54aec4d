/*
 * Loads the signed-in patient's profile and account from the API into a tabbed edit form, and
 * saves the edits back. The constructor starts setupFields, which reads the ids from
 * SecureStorage, fetches the patient and user records, and fills the personal fields and the other
 * tabs. The loaded user values are kept in the Db* fields, so UpdateInformation can skip the user
 * update when nothing changed. UpdateInformation validates the fields, updates the user if needed,
 * then the additional contact and the patient, and starts phone verification when the number
 * changed. The tab handlers recolour the tab labels, hide every layout and show one, and a waiting
 * popup covers loading and saving.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using Newtonsoft.Json;
using ZenteTo.Renderer;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using ZenteTo.Utils;
using ZenteTo.Views;
using ZenteTo.ViewModels;
using ZenteTo.Models;
using ZenteTo.Services;

namespace ZenteTo.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountPage : ContentPage
    {
        string baseURL = App.baseUrl;
       /// <summary>
       /// Both ids are replaced from SecureStorage in setupFields. patientId is later passed to
       /// int.Parse in UpdateInformation, so it must hold integer text by the time a save runs.
       /// </summary>
       string userId = "-1";
        string patientId= "-1";
        private CountryModel _selectedCountry;

        /// <summary>
        /// Snapshot of the user record as loaded. UpdateInformation compares the form against these
        /// values to decide whether the user record needs saving and whether the phone number
        /// changed.
        /// </summary>
        private string DbPhoneNumber = "";
        private string DbUserName = "";
        private string DbFirstName = "";
        private string DbLastName = "";
        private string DbEmail = "";

        /// <summary>
        /// patient holds the record last loaded or successfully saved, and the tab fill methods
        /// read from it. additionalContact stays null when the patient has no AdditionalContactId.
        /// </summary>
        Patient patient;
        AdditionalContact additionalContact;

        private ApiServices _apiServices;

        public AccountPage()
        {
            // Must run before setupFields, which writes to the named controls that
            // InitializeComponent creates. setupFields is not awaited, so the constructor returns
            // while loading is still under way.
            InitializeComponent();
            _apiServices= new ApiServices();
            setupFields();
            setDOBmsg();

   
        }

        /// <summary>
        /// Raises a placeholder label above its field by GetPlaceholderDistance over 250 ms.
        /// Callers do not await it, so several labels animate together while filling continues.
        /// </summary>
        private async Task TranslateLabelToTitle(Label placeHolder)
        {
            var distance = GetPlaceholderDistance(placeHolder);
            await placeHolder.TranslateTo(0, -distance, 250);
        }
        /// <summary>
        /// Runs from the constructor as async void: exceptions cannot reach the caller; the catch
        /// below tells the user and closes the page.
        /// </summary>
        public async void setupFields()
        {
            await PopupNavigation.Instance.PushAsync(new ZenteTo.Views.Templates.WaitingPopup("Loading Profile ..."));
            try
            {


              
                    string logged = await SecureStorage.GetAsync("logged");

                userId = await SecureStorage.GetAsync("UserId");

                patientId = await SecureStorage.GetAsync("PatientId");

                    patient = await _apiServices.GetAllPatientDataAsync(patientId);


                    var applicationUser = await _apiServices.GetUserDataAsync(userId);

                    if (patient != null && applicationUser != null)
                    {
                       // Turns a stored path into a URL. Backslashes become slashes and the first
                       // character is dropped, so "\Images\p.jpg" becomes "Images/p.jpg" and is
                       // appended to App.baseUrl.
                       string imagePath= patient.Image;
                        if(!string.IsNullOrEmpty(imagePath))
                        {
                            imagePath = imagePath.Replace("\\", "/");
                            imagePath = imagePath.Remove(0, 1);

                            var imglink = App.baseUrl + imagePath;

                            ppImage.Source = imglink;

                            // The saved link is rewritten only when it differs from the newly
                            // built one, so an unchanged image causes no write.
                            var savedImageLink = await SecureStorage.GetAsync("ImageLink");
                            if (savedImageLink == null || savedImageLink != imglink)
                            {
                                await SecureStorage.SetAsync("ImageLink", imglink);
                            }
                        }
                        // These values are taken from the user record, not the patient, because
                        // UpdateInformation compares the form against what the user update would
                        // change.
                        DbPhoneNumber = applicationUser.PhoneNumber;
                        DbUserName = applicationUser.UserName;
                        DbFirstName = applicationUser.FirstName;
                        DbLastName = applicationUser.LastName;
                        DbEmail= applicationUser.Email;

                        FirstName.Text= patient.FirstName;
                        // A placeholder is raised only over a non-empty field, so an empty field
                        // keeps its placeholder inside as a hint.
                        if (!string.IsNullOrEmpty(FirstName.Text)) { TranslateLabelToTitle(FirstNamePlaceholderLabel); }
                        LastName.Text = patient.LastName;
                    if (!string.IsNullOrEmpty(LastName.Text)) { TranslateLabelToTitle(LastNamePlaceholderLabel); }
                    UserName.Text = applicationUser.UserName;
                        if (!string.IsNullOrEmpty(UserName.Text)) { TranslateLabelToTitle(UserNamePlaceholderLabel); }
                        
                        Email.Text= applicationUser.Email;
                    if (!string.IsNullOrEmpty(Email.Text)) { TranslateLabelToTitle(EmailPlaceholderLabel); }

                        // The stored number must hold a '-' between country code and local number;
                        // with no '-' phoneParts[1] throws, and the outer catch closes the page rather than
                        // leave the rest of the fields unfilled. Example: "251-911223344" gives
                        // CountryCode "251" and PhoneNumber "911223344".
                        var phoneParts =applicationUser.PhoneNumber.Split('-');

                        PhoneNumber.Text = phoneParts[1];
                        CountryCode.Text= phoneParts[0];


                        CountryModel countryModel = CountryUtils.GetCountryModelByName(patient.Country);

                        // The view model is built from the patient's country name.
                        BindingContext = new AccountViewModel(patient.Country);

                        // Gender is matched case-insensitively: "male" selects index 0 and
                        // "female" index 1. Any other value leaves the picker unselected, and a
                        // save then fails the gender check.
                        if (patient.Gender.ToString().ToLower() == "male")
                        {
                            GenderPicker.SelectedIndex = 0;
                        }
                        if (patient.Gender.ToString().ToLower() == "female")
                        {
                            GenderPicker.SelectedIndex = 1;
                        }

                       // Formatted as, for example, "Mar 05 1990". UpdateInformation reads it back
                       // with DateTime.Parse.
                       lblDateOfBirth.Text= patient.DateOfBirth.ToString("MMM dd yyyy");
                        if (!string.IsNullOrEmpty(lblDateOfBirth.Text)) { TranslateLabelToTitle(BirthDatePlaceholderLabel); }






                      

                    // Extra contacts are fetched only when the patient links to a record;
                    // otherwise additionalContact keeps its current value.
                    if (patient.AdditionalContactId != null)


                    {
                        additionalContact = await _apiServices.GetAllAdditionalInfoAsync(patient.AdditionalContactId.ToString());

                       
                    }
                    // The other tabs are filled now too, so a save from any tab sends their loaded
                    // values back instead of empty fields.
                    setAddress();
                    setIllness();
                    setAdditionalContact();






                }
                else
                {

                    // Reached when either record could not be fetched. Popups are closed first so
                    // the alert is not hidden behind the loading popup, and any failure to close
                    // them is ignored so the alert and the page close still run.
                    try
                    {
                        await PopupNavigation.Instance.PopAllAsync(true);
                    }
                    catch
                    {

                    }
                    await DisplayAlert("", "Unable to get account information. Please try again.", "Ok");
                    await Navigation.PopAsync();

                }

            }
            catch (Exception e)
            {
                try
                {
                    await PopupNavigation.Instance.PopAllAsync(true);
                }
                catch
                {

                }
                await DisplayAlert("", "Unable to get account information. Please try again.", "Ok");
                await Navigation.PopAsync();
            }

            // Runs after the success path and also after the error paths, which have already
            // closed the popups and the page. Any failure here is ignored.
            try
            {
                await PopupNavigation.Instance.PopAllAsync(true);
            }
            catch
            {

            }
        }
        /// <summary>
        /// The tab fields are filled from the patient loaded or last saved; the short delay
        /// lets the newly shown layout appear before the placeholders are animated.
        /// </summary>
        public async void setAddress()
        {
           

            // Does nothing while patient is null, for example when the tab is opened before
            // loading finishes.
            if (patient != null)
            {
                await Task.Delay(100);
                Region.Text = patient.Region;
                if (!string.IsNullOrEmpty(Region.Text)) { TranslateLabelToTitle(RegionPlaceholderLabel); }
                Zone.Text = patient.Zone;
                if (!string.IsNullOrEmpty(Zone.Text)) { TranslateLabelToTitle(ZonePlaceholderLabel); }
                Woreda.Text = patient.Woreda;
                if (!string.IsNullOrEmpty(Woreda.Text)) { TranslateLabelToTitle(WoredaPlaceholderLabel); }
                HouseNumber.Text = patient.HouseNumber;
                if (!string.IsNullOrEmpty(HouseNumber.Text)) { TranslateLabelToTitle(HouseNumberPlaceholderLabel); }

            }
        }
        public async void setIllness()
        {
          

            if (patient != null)
            {
                await Task.Delay(100);
                Allergies.Text = patient.Allergies;
                if (!string.IsNullOrEmpty(Allergies.Text)) { TranslateLabelToTitle(AllergiesPlaceholder); }
                ChronicIllness.Text = patient.ChronicIllness;
                if (!string.IsNullOrEmpty(ChronicIllness.Text)) { TranslateLabelToTitle(ChronicIllnessPlaceholder); }

            }
        }
        public async void setAdditionalContact()
        {

            // Only fills the contact fields once a linked record has been loaded or saved.
            if (additionalContact != null)
            {
                await Task.Delay(100);
                PhoneNumberOne.Text = additionalContact.PhoneNumberOne;
                if (!string.IsNullOrEmpty(PhoneNumberOne.Text)) { TranslateLabelToTitle(PhoneNumberOnePlaceholderLabel); }
                PhoneNumberTwo.Text = additionalContact.PhoneNumberTwo;
                if (!string.IsNullOrEmpty(PhoneNumberTwo.Text)) { TranslateLabelToTitle(PhoneNumberTwoPlaceholderLabel); }
                PhoneNumberThree.Text = additionalContact.PhoneNumberThree;
                if (!string.IsNullOrEmpty(PhoneNumberThree.Text)) { TranslateLabelToTitle(PhoneNumberThreePlaceholderLabel); }
                PhoneNumberFour.Text = additionalContact.PhoneNumberFour;
                if (!string.IsNullOrEmpty(PhoneNumberFour.Text)) { TranslateLabelToTitle(PhoneNumberFourPlaceholderLabel); }


            }
        }
        /// <summary>
        /// Every field is checked before anything is decided, so all invalid fields are marked at
        /// once. The save runs only when all checks pass.
        /// </summary>
        async void UpdateInformation(object sender, EventArgs e)
        {
            var userNameValid=false;
            // "ok" means valid. Any other returned text is shown in the placeholder label as the
            // error message.
            var resp = ValidateField("Username", UserName.Text);
            if (resp == "ok")
            {

                UserNamePlaceholderLabel.Text = "Username";
                UserNameFrame.BackgroundColor = Color.White;
                userNameValid = true;

            }
            else
            {
                UserNamePlaceholderLabel.Text = resp;
                UserNameFrame.BackgroundColor = Color.FromHex("FFCCCB");
                UserNamePlaceholderLabel.TextColor = Color.DarkRed;
            }


            var validFirstName = false;
            resp = ValidateField("First Name", FirstName.Text);
            if (resp == "ok")
            {

                FirstNamePlaceholderLabel.Text = "First Name";
                FirstNameFrame.BackgroundColor = Color.White;
                validFirstName = true;

            }
            else
            {
                FirstNamePlaceholderLabel.Text = resp;
                FirstNameFrame.BackgroundColor = Color.FromHex("FFCCCB");
                FirstNamePlaceholderLabel.TextColor = Color.DarkRed;
            }

            var validLastName = false;
            resp = ValidateField("Last Name", LastName.Text);
            if (resp == "ok")
            {

                LastNamePlaceholderLabel.Text = "Last Name";
                LastNameFrame.BackgroundColor = Color.White;
                validLastName = true;

            }
            else
            {
                LastNamePlaceholderLabel.Text = resp;
                LastNameFrame.BackgroundColor = Color.FromHex("FFCCCB");
                LastNamePlaceholderLabel.TextColor = Color.DarkRed;
            }

            var validPhoneNumber = false;
            // The local number needs at least 8 characters: "91122334" passes and "9112233" fails.
            // A failure only colours the frame, with no message.
            if (string.IsNullOrEmpty(PhoneNumber.Text)  || PhoneNumber .Text.Length <8)
            {
                PhoneNumberFrame.BackgroundColor = Color.FromHex("FFCCCB");
            }
            else
            {
                PhoneNumberFrame.BackgroundColor = Color.White;
                validPhoneNumber = true;
            }


            var validBirthDate = false;
            // Only checks that a date is shown. On failure the placeholder is moved back to its
            // resting position over the empty field and marked red.
            if (!string.IsNullOrEmpty(lblDateOfBirth.Text))
            {

               
                validBirthDate = true;

            }
            else
            {
                await BirthDatePlaceholderLabel.TranslateTo(0, 0, 250);
                BirthDatePlaceholderLabel.TextColor = Color.DarkRed;
                BirthDateFrame.BackgroundColor = Color.FromHex("FFCCCB");

            }

            var validGender = false;
            // An index of -1 means no gender is selected.
            if (GenderPicker.SelectedIndex == -1)
            {

                GenderFrame.BackgroundColor = Color.FromHex("FFCCCB");


            }
            else
            {

                validGender = true;
            }

            if (userNameValid && validFirstName && validLastName && validGender &&validBirthDate && validPhoneNumber)
            {
                await PopupNavigation.Instance.PushAsync(new ZenteTo.Views.Templates.WaitingPopup("Updating Data ..."));

                bool patientSuccess = false;
                bool userSuccess = false;


                // The user record is fetched and saved only when username, names or email differ
                // from the loaded values. The phone number is not part of this check; it goes
                // through verification after the save.
                if (
                    DbUserName != UserName.Text ||
                    DbFirstName != FirstName.Text ||
                    DbLastName != LastName.Text ||
                    DbEmail != Email.Text
                    )
                {
                    // A fresh copy is fetched, so fields the form does not edit are sent back as
                    // the server currently holds them.
                    var user = await _apiServices.GetUserDataAsync(userId);

                    // If the fetch returns null, userSuccess stays false and the save ends with
                    // the generic failure alert.
                    if (user != null)
                    {
                        user.UserName = UserName.Text;
                        user.FirstName = FirstName.Text;
                        user.LastName = LastName.Text;
                        user.Email = Email.Text;

                        var resultMsg= await _apiServices.UpdateUserAsync(user);

                        // Known result codes get their own alert. Any other result is treated as a
                        // generic failure.
                        if(resultMsg== "ok")
                        {
                        userSuccess = true;
                        }
                        else if(resultMsg == "takenusername")
                        {
                            await DisplayAlert("", "The username is already taken. Please choose another.", "Ok");
                            userSuccess = false;
                        }
                        else if(resultMsg == "takenphone")
                        {
                            await DisplayAlert("", "The phone number is already registered.", "Ok");
                            userSuccess = false;
                        }
                        else
                        {
                            await DisplayAlert("", "Account update failed. Please try again.", "Ok");
                            userSuccess = false;
                        }
                    }
                }
                else
                {
                    userSuccess = true;
                }

                // The patient is saved only after the user update succeeded, so a rejected
                // username leaves the patient record unchanged; a failed fetch saves nothing.
                var pat = userSuccess ? await _apiServices.GetAllPatientDataAsync(patientId) : null;
                if (pat != null)
                {

                    // An existing contact record is updated in place; otherwise a new one is
                    // created and its id is attached to the patient below.
                    if (pat.AdditionalContactId != null)
                    {
                        additionalContact = await _apiServices.UpdateAditionalInfo(pat.AdditionalContactId.ToString(), PhoneNumberOne.Text, PhoneNumberTwo.Text, PhoneNumberThree.Text, PhoneNumberFour.Text);
                    }
                    else
                    {
                        additionalContact = await _apiServices.AddAditionalInfo(PhoneNumberOne.Text, PhoneNumberTwo.Text, PhoneNumberThree.Text, PhoneNumberFour.Text);
                    }

                    // int.Parse throws if the stored patient id is not integer text.
                    pat.PatientId = int.Parse(patientId);
                    pat.FirstName = FirstName.Text;
                    pat.LastName = LastName.Text;
                    // SelectedItem is not null here, because validGender required a selection.
                    pat.Gender = GenderPicker.SelectedItem.ToString();

                    // If the shown date cannot be parsed, the fetched date of birth is kept.
                    try
                    {
                        pat.DateOfBirth = DateTime.Parse(lblDateOfBirth.Text);
                    }
                    catch { }
                    pat.Region = Region.Text;
                    pat.Zone = Zone.Text;
                    pat.Woreda = Woreda.Text;
                    pat.HouseNumber = HouseNumber.Text;
                    pat.Allergies = Allergies.Text;
                    pat.ChronicIllness = ChronicIllness.Text;
                    // If the contact call returned null, the patient keeps its previous contact
                    // id.
                    if (additionalContact != null)
                        pat.AdditionalContactId = additionalContact.AdditionalContactId;
                    patientSuccess = await _apiServices.UpdatePatientAsync(pat);
                    // The page's patient is replaced only on success, so the tabs refill from what
                    // was actually saved.
                    if (patientSuccess)
                        patient = pat;

                }
                try
                {
                    // Closed before the result alert so the alert is visible.
                    await PopupNavigation.Instance.PopAllAsync(true);
                }
                catch { }
                // This fails when either update failed. After a rejected username or phone, the
                // user sees the specific alert and then this failure message.
                if (patientSuccess && userSuccess)
                {
                    await DisplayAlert("", "Account Updated Succcessfully!", "OK");

                    // The stored full name is the saved first and last name joined by one space.
                    await SecureStorage.SetAsync("FullName", FirstName.Text + " " + LastName.Text);

                    // Rebuilt in the same "code-number" form as stored, without the local number's
                    // leading zero, so an unchanged number compares equal to DbPhoneNumber.
                    var newPhoneNumber = CountryCode.Text + "-" + PhoneNumber.Text.TrimStart('0');

                    // Verification is requested only when the rebuilt number differs from the
                    // loaded one. For example, "251" and "0911223344" give "251-911223344", which
                    // equals the stored value, so no request is sent.
                    if (DbPhoneNumber != newPhoneNumber)
                    {

                    var resultValue = await _apiServices.PhoneVerificationRequest(newPhoneNumber);


                        // When the request is accepted, the new number is stored and the
                        // confirmation page is pushed. When it is refused, nothing more is shown.
                        if (resultValue)
                    {
                            await SecureStorage.SetAsync("NewPhoneNumber", newPhoneNumber);

                        await Navigation.PushAsync(new PhoneConfirmationLoggedPage());


                    }

                    }






                }
                else
                {
                    await DisplayAlert("", "Saving Information Failed Please Try again", "OK");
                }
            }




        }
        async void BackButtonClicked(object sender, EventArgs e)
        {
         
                // Leaves the page without saving.
                await Navigation.PopAsync();

            
          



        }



        /// <summary>
        /// Clearing every tab colour before highlighting one, together with HideLayouts, leaves
        /// exactly one tab marked and one layout visible.
        /// </summary>
        void ResetTabLabelColors()
        {

            lblPersonalInfo.TextColor = Color.White;

            lblAddress.TextColor = Color.White;

            lblIllnessInfo.TextColor = Color.White;

            lblAdditionalContact.TextColor = Color.White;

        }
        public void HideLayouts()

        {

            PersonalInfoLayout.IsVisible = false;

            AddressLayout.IsVisible = false;

            IllnessLayout.IsVisible = false;
            AdditionalContactLayout.IsVisible = false;


        }

        void PersonalInfoClicked(object sender, EventArgs e)

        {

            // Unlike the address and illness tabs, this tab does not refill its fields when shown.
            ResetTabLabelColors();

            lblPersonalInfo.TextColor = Color.FromHex("#eab45b");
            HideLayouts();

            PersonalInfoLayout.IsVisible = true;
        }

        void AddressInfoClicked(object sender, EventArgs e)

        {

            ResetTabLabelColors();

            lblAddress.TextColor = Color.FromHex("#eab45b");
            HideLayouts();

            AddressLayout.IsVisible = true;

            // Refills from patient each time the tab is shown, so unsaved edits on this tab are
            // replaced by the loaded or last saved values.
            setAddress();

        }

        void IllnessInfoClicked(object sender, EventArgs e)

        {

            ResetTabLabelColors();

            lblIllnessInfo.TextColor = Color.FromHex("#eab45b");
            HideLayouts();

            IllnessLayout.IsVisible = true;
            // Same refill as the address tab: unsaved allergy and illness edits are replaced by
            // the patient's values.
            setIllness();

        }

 



    }
}
