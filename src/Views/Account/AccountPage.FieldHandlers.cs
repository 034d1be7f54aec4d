/*
 * Field handlers for the account page's edit form: focus and unfocus events animate each entry's
 * placeholder label, validate some fields and recolour their frames. On focus, a placeholder turns
 * gray and slides up by the distance from GetPlaceholderDistance. On unfocus with an empty entry,
 * it slides back to rest. Username, first name and last name go through ValidateField, and the
 * handlers compare its result with the string "ok"; the phone number uses its own digit check. The
 * birth date arrives through a MessagingCenter subscription rather than an entry, and the profile
 * picture handler uploads a picked photo and stores the resulting URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using ZenteTo.Models;
using ZenteTo.Services;
using ZenteTo.Views.Templates;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Account
{
    public partial class AccountPage : ContentPage
    {
        /// <summary>
        /// Switches to the additional-contact tab. The highlight and visibility are set after
        /// ResetTabLabelColors and HideLayouts run, so whatever those reset comes first and this
        /// tab's settings win; the contact data is loaded last, once the layout is visible.
        /// </summary>
        private void AdditionalContactClicked(object sender, EventArgs e)
        {
            ResetTabLabelColors();
            lblAdditionalContact.TextColor = Color.FromHex("#eab45b");
            HideLayouts();
            AdditionalContactLayout.IsVisible = true;
            setAdditionalContact();
        }

        /// <summary>
        /// Returns how far a floating placeholder moves up, which is the label's current rendered
        /// Height, since both platform branches start from zero. For a label rendered 20 units
        /// tall, the focus handlers call TranslateTo(0, -20, 250), which lifts it exactly its own
        /// height above its resting spot.
        /// </summary>
        double GetPlaceholderDistance(Label control)
        {
            double placeholderDistance = 0;




            // Both branches set the same offset of zero, so the result is the same on iOS and on
            // other platforms.
            if (Device.RuntimePlatform == Device.iOS)
            {
                placeholderDistance = 0;
            }
            else
            {
                placeholderDistance = 0;
            }

            placeholderDistance += control.Height;

            return placeholderDistance;
        }

        /// <summary>
        /// Returns an error message for a placeholder label, or the value "ok", which callers test
        /// with ==. Null and empty text give the "required" message; otherwise only the length is
        /// checked. For example, "ab" gives "*Username is too short" and "abc" gives "ok".
        /// Whitespace counts toward the length, so three spaces pass.
        /// </summary>
        public string ValidateField(string fieldName, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "*" + fieldName + " is required";
            }
            else
            {
                if (text.Length < 3)
                {
                    return "*" + fieldName + " is too short";
                }
                else
                {
                    return "ok";
                }
            }
        }

        /// <summary>
        /// Registers a handler for string messages keyed "bd" with a DateSelector sender, and this
        /// is how the chosen date reaches this page. It has to run before such a message is sent,
        /// because MessagingCenter delivers only to subscribers that already exist.
        /// </summary>
        private async void setDOBmsg()
        {
            MessagingCenter.Subscribe<DateSelector, string>(this, "bd", async (sender, arg) =>
            {
                
                lblDateOfBirth.Text = arg;

                // A non-empty date raises the placeholder and clears the error look. An empty one
                // drops the placeholder back and shows the error colours. In this branch the
                // colours change before the slide; the empty branch does it the other way round.
                if (!string.IsNullOrEmpty(lblDateOfBirth.Text))
                {
                    BirthDatePlaceholderLabel.TextColor = Color.Gray;
                    BirthDateFrame.BackgroundColor = Color.White;

                    Label control = BirthDatePlaceholderLabel;
                    double placeholderDistance = GetPlaceholderDistance(control);
                    await control.TranslateTo(0, -placeholderDistance, 250);

                }
                else
                {
                    await BirthDatePlaceholderLabel.TranslateTo(0, 0, 250);
                    BirthDatePlaceholderLabel.TextColor = Color.DarkRed;
                    BirthDateFrame.BackgroundColor = Color.FromHex("FFCCCB");
                }
            });
        }

        /// <summary>
        /// Only opens the date popup, without awaiting the push. The date label is filled in later
        /// by the "bd" subscription in setDOBmsg, not by this method.
        /// </summary>
        private void SelectBirthDate(object sender, EventArgs e)
        {
            PopupNavigation.PushAsync(new DateSelector());
        }

        /// <summary>
        /// Raises the username placeholder above the entry and turns it gray, which clears any dark
        /// red left by an earlier failed check. The error text itself stays until the next unfocus
        /// rewrites it.
        /// </summary>
        private async void UserNameTextBox_Focused(object sender, FocusEventArgs e)
        {
            UserNamePlaceholderLabel.TextColor = Color.Gray;





            // The distance is read at focus time, so the label moves by its height as currently
            // rendered.
            Label control = UserNamePlaceholderLabel;
            double placeholderDistance = GetPlaceholderDistance(control);
            await control.TranslateTo(0, -placeholderDistance, 250);
        }

        private async void UserNameTextBox_Unfocused(object sender, FocusEventArgs e)
        {
            // The empty case is handled here with its own message ending in a period, so
            // ValidateField's "required" text is never shown for this field. The placeholder only
            // drops back into the box when the field is empty.
            if (string.IsNullOrEmpty(UserName.Text))
            {
                await UserNamePlaceholderLabel.TranslateTo(0, 0, 250);
                UserNamePlaceholderLabel.Text = "*Username is required.";
                UserNameFrame.BackgroundColor = Color.FromHex("FFCCCB");
                UserNamePlaceholderLabel.TextColor = Color.DarkRed;
            }
            else
            {
                // Only non-empty text reaches ValidateField, so only the too-short message can
                // appear here. On success the placeholder text is restored, but its colour stays
                // the gray set on focus, and the label stays raised above the text.
                string result = ValidateField("Username", UserName.Text);

                if (result == "ok")
                {
                    UserNamePlaceholderLabel.Text = "Username";
                    UserNameFrame.BackgroundColor = Color.White;
                }
                else
                {
                    UserNamePlaceholderLabel.Text = result;
                    UserNameFrame.BackgroundColor = Color.FromHex("FFCCCB");
                    UserNamePlaceholderLabel.TextColor = Color.DarkRed;
                }
            }
        }

        /// <summary>
        /// Same float-up behaviour as the username entry, applied to the first-name placeholder.
        /// </summary>
        private async void FirstNameTextBox_Focused(object sender, FocusEventArgs e)
        {
            FirstNamePlaceholderLabel.TextColor = Color.Gray;





            Label control = FirstNamePlaceholderLabel;
            double placeholderDistance = GetPlaceholderDistance(control);
            await control.TranslateTo(0, -placeholderDistance, 250);
        }

        /// <summary>
        /// Mirrors the username unfocus logic. An empty field drops the placeholder and shows its
        /// own required message. Non-empty text is checked by ValidateField, so "Al" shows "*First
        /// Name is too short".
        /// </summary>
        private async void FirstNameTextBox_Unfocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(FirstName.Text))
            {
                await FirstNamePlaceholderLabel.TranslateTo(0, 0, 250);
                FirstNamePlaceholderLabel.Text = "*First Name is required.";
                FirstNameFrame.BackgroundColor = Color.FromHex("FFCCCB");
                FirstNamePlaceholderLabel.TextColor = Color.DarkRed;
            }
            else
            {
                string result = ValidateField("First Name", FirstName.Text);

                if (result == "ok")
                {
                    FirstNamePlaceholderLabel.Text = "First Name";
                    FirstNameFrame.BackgroundColor = Color.White;
                }
                else
                {
                    FirstNamePlaceholderLabel.Text = result;
                    FirstNameFrame.BackgroundColor = Color.FromHex("FFCCCB");
                    FirstNamePlaceholderLabel.TextColor = Color.DarkRed;
                }
            }
        }
        /// <summary>
        /// Same float-up behaviour as the username entry, applied to the last-name placeholder.
        /// </summary>
        private async void LastNameTextBox_Focused(object sender, FocusEventArgs e)
        {
            LastNamePlaceholderLabel.TextColor = Color.Gray;





            Label control = LastNamePlaceholderLabel;
            double placeholderDistance = GetPlaceholderDistance(control);
            await control.TranslateTo(0, -placeholderDistance, 250);
        }

        /// <summary>
        /// Same validation flow as the first name, with "Last Name" passed to ValidateField for its
        /// messages.
        /// </summary>
        private async void LastNameTextBox_Unfocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(LastName.Text))
            {
                await LastNamePlaceholderLabel.TranslateTo(0, 0, 250);
                LastNamePlaceholderLabel.Text = "*Last Name is required.";
                LastNameFrame.BackgroundColor = Color.FromHex("FFCCCB");
                LastNamePlaceholderLabel.TextColor = Color.DarkRed;
            }
            else
            {
                string result = ValidateField("Last Name", LastName.Text);

                if (result == "ok")
                {
                    LastNamePlaceholderLabel.Text = "Last Name";
                    LastNameFrame.BackgroundColor = Color.White;
                }
                else
                {
                    LastNamePlaceholderLabel.Text = result;
                    LastNameFrame.BackgroundColor = Color.FromHex("FFCCCB");
                    LastNamePlaceholderLabel.TextColor = Color.DarkRed;
                }
            }
        }

        /// <summary>
        /// Only the frame colour signals a bad number; no message is shown and no placeholder
        /// moves. The input must be at least 8 characters and all digits: "12345678" passes, while
        /// "1234 5678" and "+12345678" fail on the space or the plus sign. char.IsDigit also
        /// accepts digits from other Unicode scripts.
        /// </summary>
        private async void PhoneNumberTextBox_Unfocused(object sender, FocusEventArgs e)
        {

            string input = PhoneNumber.Text;

            if (string.IsNullOrEmpty(input) || input.Length < 8 || (!input.All(char.IsDigit)))
            {
                PhoneNumberFrame.BackgroundColor = Color.FromHex("FFCCCB");
            }
            else
            {
                PhoneNumberFrame.BackgroundColor = Color.White;
            }
        }

        /// <summary>
        /// The address entries use a shared pattern. Focus turns the placeholder gray and raises
        /// it. Unfocus lowers it only when the entry is empty, with no validation or colour change,
        /// so a filled field keeps its label above the text.
        /// </summary>
        private async void RegionTextBox_Focused(object sender, FocusEventArgs e)
        {
            RegionPlaceholderLabel.TextColor = Color.Gray;





            Label control = RegionPlaceholderLabel;
            double placeholderDistance = GetPlaceholderDistance(control);
            await control.TranslateTo(0, -placeholderDistance, 250);
        }

        /// <summary>
        /// No check is made on the region text; a filled entry simply leaves its placeholder
        /// raised.
        /// </summary>
        private async void RegionTextBox_Unfocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(Region.Text))
            {
                await RegionPlaceholderLabel.TranslateTo(0, 0, 250);
            }

        }

        private async void ZoneTextBox_Focused(object sender, FocusEventArgs e)
        {
            ZonePlaceholderLabel.TextColor = Color.Gray;





            Label control = ZonePlaceholderLabel;
            double placeholderDistance = GetPlaceholderDistance(control);
            await control.TranslateTo(0, -placeholderDistance, 250);
        }

        private async void ZoneTextBox_Unfocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(Zone.Text))
            {
                await ZonePlaceholderLabel.TranslateTo(0, 0, 250);
            }

        }

        private async void WoredaTextBox_Focused(object sender, FocusEventArgs e)
        {
            WoredaPlaceholderLabel.TextColor = Color.Gray;





            Label control = WoredaPlaceholderLabel;
            double placeholderDistance = GetPlaceholderDistance(control);
            await control.TranslateTo(0, -placeholderDistance, 250);
        }

        private async void WoredaTextBox_Unfocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(Woreda.Text))
            {
                await WoredaPlaceholderLabel.TranslateTo(0, 0, 250);
            }

        }

        private async void HouseNumberTextBox_Focused(object sender, FocusEventArgs e)
        {
            HouseNumberPlaceholderLabel.TextColor = Color.Gray;





            Label control = HouseNumberPlaceholderLabel;
            double placeholderDistance = GetPlaceholderDistance(control);
            await control.TranslateTo(0, -placeholderDistance, 250);
        }

        private async void HouseNumberTextBox_Unfocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(HouseNumber.Text))
            {
                await HouseNumberPlaceholderLabel.TranslateTo(0, 0, 250);
            }

        }

        /// <summary>
        /// Allergies and chronic illness follow the same raise-and-lower pattern as the address
        /// fields, each with its own placeholder label.
        /// </summary>
        private async void Allergies_Focused(object sender, FocusEventArgs e)
        {
            AllergiesPlaceholder.TextColor = Color.Gray;


            Label control = AllergiesPlaceholder;
            double placeholderDistance = GetPlaceholderDistance(control);
            await control.TranslateTo(0, -placeholderDistance, 250);
        }

        private async void Allergies_Unfocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(Allergies.Text))
            {
                await AllergiesPlaceholder.TranslateTo(0, 0, 250);
            }

        }

        private async void Chronic_Focused(object sender, FocusEventArgs e)
        {
            ChronicIllnessPlaceholder.TextColor = Color.Gray;


            Label control = ChronicIllnessPlaceholder;
            double placeholderDistance = GetPlaceholderDistance(control);
            await control.TranslateTo(0, -placeholderDistance, 250);
        }

        private async void Chronic_Unfocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(ChronicIllness.Text))
            {
                await ChronicIllnessPlaceholder.TranslateTo(0, 0, 250);
            }

        }

        /// <summary>
        /// The four additional phone entries get no digit or length check, unlike PhoneNumber; they
        /// only move their placeholders.
        /// </summary>
        private async void PhoneNumberOneTextBox_Focused(object sender, FocusEventArgs e)
        {
            PhoneNumberOnePlaceholderLabel.TextColor = Color.Gray;





            Label control = PhoneNumberOnePlaceholderLabel;
            double placeholderDistance = GetPlaceholderDistance(control);
            await control.TranslateTo(0, -placeholderDistance, 250);
        }

        private async void PhoneNumberOneTextBox_Unfocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(PhoneNumberOne.Text))
            {
                await PhoneNumberOnePlaceholderLabel.TranslateTo(0, 0, 250);
            }

        }

        private async void PhoneNumberTwoTextBox_Focused(object sender, FocusEventArgs e)
        {
            PhoneNumberTwoPlaceholderLabel.TextColor = Color.Gray;





            Label control = PhoneNumberTwoPlaceholderLabel;
            double placeholderDistance = GetPlaceholderDistance(control);
            await control.TranslateTo(0, -placeholderDistance, 250);
        }

        private async void PhoneNumberTwoTextBox_Unfocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(PhoneNumberTwo.Text))
            {
                await PhoneNumberTwoPlaceholderLabel.TranslateTo(0, 0, 250);
            }

        }

        private async void PhoneNumberThreeTextBox_Focused(object sender, FocusEventArgs e)
        {
            PhoneNumberThreePlaceholderLabel.TextColor = Color.Gray;





            Label control = PhoneNumberThreePlaceholderLabel;
            double placeholderDistance = GetPlaceholderDistance(control);
            await control.TranslateTo(0, -placeholderDistance, 250);
        }

        private async void PhoneNumberThreeTextBox_Unfocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(PhoneNumberThree.Text))
            {
                await PhoneNumberThreePlaceholderLabel.TranslateTo(0, 0, 250);
            }

        }

        private async void PhoneNumberFourTextBox_Focused(object sender, FocusEventArgs e)
        {
            PhoneNumberFourPlaceholderLabel.TextColor = Color.Gray;





            Label control = PhoneNumberFourPlaceholderLabel;
            double placeholderDistance = GetPlaceholderDistance(control);
            await control.TranslateTo(0, -placeholderDistance, 250);
        }

        private async void PhoneNumberFourTextBox_Unfocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(PhoneNumberFour.Text))
            {
                await PhoneNumberFourPlaceholderLabel.TranslateTo(0, 0, 250);
            }
        }

        /// <summary>
        /// Lets the user pick a photo, uploads it through _apiServices, and then shows and stores
        /// the returned path as a full URL. If the picker is cancelled it returns null and nothing
        /// on the page changes.
        /// </summary>
        private async void ChangeProfilePicture(object sender, EventArgs e)
        {

            var result = await MediaPicker.PickPhotoAsync(new MediaPickerOptions
            {
                Title = "Please Pick your profile picture"

            });

            if (result != null)
            {
                // The busy indicator and the dimmed image cover the upload. They are cleared at
                // the end whether or not a link came back.
                busyIndicatorImage.IsVisible = true;
                busyIndicatorImage.IsRunning = true;
                ppImage.Opacity = 0.2;
                
                Stream stream = await result.OpenReadAsync();
                string fileName = result.FileName;
                string link = await _apiServices.ProfilePictureUpload(stream, fileName);
                // A null link leaves both the current image and the stored value unchanged.
                if (link != null)
                {
                    link = link.Replace("\\", "/");
                    link = link.Remove(0, 1);
                    string url = baseURL + link;
                    
                    ppImage.Source = url;
                    // The full URL is kept in SecureStorage under "ImageLink", so code that reads
                    // that key later gets the new picture.
                    await SecureStorage.SetAsync("ImageLink", url);
                }
                busyIndicatorImage.IsVisible = false;
                busyIndicatorImage.IsRunning = false;
                ppImage.Opacity = 1;


            }
    
        }


        /// <summary>
        /// The email entry follows the address-field pattern: there is no format check, and the
        /// placeholder drops back only when the field is empty.
        /// </summary>
        private async void EmailTextBox_Focused(object sender, FocusEventArgs e)
        {
            EmailPlaceholderLabel.TextColor = Color.Gray;


            Label control = EmailPlaceholderLabel;
            double placeholderDistance = GetPlaceholderDistance(control);
            await control.TranslateTo(0, -placeholderDistance, 250);
        }

        private async void EmailTextBox_Unfocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(Email.Text))
            {
                await EmailPlaceholderLabel.TranslateTo(0, 0, 250);
            }

        }


    }
}
