using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZenteTo.Behaviors;
using ZenteTo.Controls;
using ZenteTo.Global;
using ZenteTo.Models;
using ZenteTo.Questionnaire;
using ZenteTo.Renderer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Essentials.Permissions;

namespace ZenteTo.Views.SponserDependant
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddFamilyMemberPage : ContentPage
    {
        private StackLayout BasicInfoLayout;
        private EntryOutlined FirstName;
        private EntryOutlined LastName;
        private Frame EntryFrame;
        private Label PlaceHolderLabel;
        private Label CountryCodeLabel;
        private BorderlessEntry PhoneNumberEntry;
        private Frame GenderFrame;
        private Label GenderPlaceHolderLabel;
        private CustomPicker GenderPicker;
        private Frame DateOfBirthFrame;
        private Label DateOfBirthPlaceHolderLabel;
        private Label lblDateOfBirth;
        private CollectionView RelationsView;
        private EntryOutlined EntryRelation;
        private Label ErrorLabel;
        private StackLayout AddressLayout;
        private EntryOutlined Region;
        private EntryOutlined Zone;
        private EntryOutlined Woreda;
        private EntryOutlined HouseNumber;
        private StackLayout IllnessLayout;
        private Frame AllergiesFrame;
        private Label AllergiesPlaceholder;
        private CustomEditor Allergies;
        private Frame ChronicIllnessFrame;
        private Label ChronicIllnessPlaceholder;
        private CustomEditor ChronicIllness;

        public AddFamilyMemberPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the whole page in code. The three steps are stacked in one scroll view, and the
        /// Next and Back handlers keep exactly one of them visible at a time.
        /// </summary>
        private void InitializeComponent()
        {
            NavigationPage.SetHasBackButton(this, true);
            Title = "Add Family Member";
            Shell.SetNavBarIsVisible(this, false);
            NavigationPage.SetHasNavigationBar(this, false);

            #region Header
            var backButton = new ImageButton
            {
                Source = "back_arrow_black.png",
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0)
            };
            if (Device.RuntimePlatform == Device.iOS)
            {
                backButton.HeightRequest = 22;
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                backButton.HeightRequest = 19;
            }
            else
            {
                backButton.HeightRequest = 0;
            }
            backButton.Clicked += ClosePage;
            backButton.SetBinding(ImageButton.CommandProperty, "BackCommand");

            var titleLabel = new Label
            {
                Text = "Add Family Members",
                TextColor = Color.Black,
                FontSize = 22,
                FontFamily = "Myriad-Bold",
                Margin = new Thickness(10, 0, 0, 0),
                VerticalOptions = LayoutOptions.Start
            };

            var headerLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 15,
                VerticalOptions = LayoutOptions.Start,
                Children = { backButton, titleLabel }
            };
            if (Device.RuntimePlatform == Device.iOS)
            {
                headerLayout.Margin = new Thickness(15, 60, 15, 0);
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                headerLayout.Margin = new Thickness(20, 20, 15, 0);
            }
            #endregion

            #region Basic Information
            var basicTitle = new Label
            {
                Text = "Basic Information",
                FontSize = 18,
                Margin = new Thickness(5)
            };

            FirstName = CreateOutlinedEntry("First Name*");
            LastName = CreateOutlinedEntry("Last Name*");

            EntryFrame = new Frame();
            StyleInputFrame(EntryFrame);
            PlaceHolderLabel = CreatePlaceholderLabel("Phone Number", LayoutOptions.Center, new Thickness(10, 0, 0, 0));
            CountryCodeLabel = new Label
            {
                IsVisible = false,
                Text = "+251",
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 17,
                Margin = new Thickness(10, 0, 0, 0),
                Padding = new Thickness(5, 0)
            };
            PhoneNumberEntry = new BorderlessEntry
            {
                HeightRequest = 60,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(55, 0, 0, 0),
                IsSpellCheckEnabled = false
            };
            PhoneNumberEntry.Focused += TextBox_Focused;
            PhoneNumberEntry.Unfocused += TextBox_Unfocused;
            var phoneGrid = new Grid
            {
                Children = { EntryFrame, PlaceHolderLabel, CountryCodeLabel, PhoneNumberEntry }
            };

            GenderFrame = new Frame();
            StyleInputFrame(GenderFrame);
            GenderPlaceHolderLabel = CreatePlaceholderLabel("Gender*", LayoutOptions.Center, new Thickness(10, 0, 0, 0));
            GenderPicker = new CustomPicker
            {
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 17,
                HeightRequest = 60,
                Margin = new Thickness(10, 5),
                TextColor = Color.Black
            };
            GenderPicker.SetValue(CustomPicker.CornerRadiusProperty, 10d);
            GenderPicker.SetValue(CustomPicker.IsCurvedCornersEnabledProperty, true);
            GenderPicker.SetValue(CustomPicker.BorderColorProperty, Color.Transparent);
            GenderPicker.SelectedIndexChanged += GdPicker_IndexChanged;
            GenderPicker.Unfocused += GdPicker_UnFocused;
            GenderPicker.Items.Add("Male");
            GenderPicker.Items.Add("Female");
            var genderGrid = new Grid
            {
                Children = { GenderFrame, GenderPlaceHolderLabel, GenderPicker }
            };

            DateOfBirthFrame = new Frame();
            StyleInputFrame(DateOfBirthFrame);
            DateOfBirthPlaceHolderLabel = CreatePlaceholderLabel("Date Of Birth*", LayoutOptions.Center, new Thickness(10, 0, 0, 0));
            lblDateOfBirth = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 17,
                HeightRequest = 60,
                Margin = new Thickness(10, 5),
                TextColor = Color.Black
            };
            var birthDateTap = new TapGestureRecognizer();
            birthDateTap.Tapped += Select_BirthDate;
            lblDateOfBirth.GestureRecognizers.Add(birthDateTap);
            var dateOfBirthGrid = new Grid
            {
                Children = { DateOfBirthFrame, DateOfBirthPlaceHolderLabel, lblDateOfBirth }
            };

            var relationLabel = new Label
            {
                Text = "Relation",
                TextColor = Color.Gray,
                FontSize = 14
            };
            RelationsView = new CollectionView
            {
                Margin = new Thickness(5),
                HeightRequest = 50,
                SelectionMode = SelectionMode.Single,
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Horizontal)
                {
                    VerticalItemSpacing = 0,
                    HorizontalItemSpacing = 5
                }
            };
            RelationsView.SelectionChanged += OnRelationSelected;
            RelationsView.SetBinding(ItemsView.ItemsSourceProperty, "Relations");
            var relationTemplate = new RelationItemTemplate { root = this };
            RelationsView.ItemTemplate = new DataTemplate(relationTemplate.LoadDataTemplate);
            EntryRelation = CreateOutlinedEntry("Other Relation");
            EntryRelation.TextChanged += RelationEntryChanged;
            var relationFrame = new Frame
            {
                CornerRadius = 10,
                HasShadow = false,
                BorderColor = Color.LightGray,
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Children = { relationLabel, RelationsView, EntryRelation }
                }
            };

            ErrorLabel = new Label
            {
                Text = "Please fill in required(*) fields.",
                TextColor = Color.Red,
                FontSize = 14,
                IsVisible = false
            };

            var basicNextButton = new Button
            {
                Text = "Next",
                BackgroundColor = Color.DarkGreen,
                Margin = new Thickness(20, 5),
                CornerRadius = 5
            };
            basicNextButton.Clicked += btnBasicNext;

            BasicInfoLayout = new StackLayout
            {
                Padding = new Thickness(20),
                Spacing = 15,
                Children =
                {
                    basicTitle,
                    FirstName,
                    LastName,
                    phoneGrid,
                    genderGrid,
                    dateOfBirthGrid,
                    relationFrame,
                    ErrorLabel,
                    basicNextButton
                }
            };
            #endregion

            #region Address Information
            var addressTitle = new Label
            {
                Text = "Address Information",
                FontSize = 18,
                Margin = new Thickness(5)
            };
            Region = CreateOutlinedEntry("Region");
            Zone = CreateOutlinedEntry("Zone/Subcity");
            Woreda = CreateOutlinedEntry("Woreda");
            HouseNumber = CreateOutlinedEntry("House Number");

            var addressBackButton = new Button
            {
                Text = "Back",
                BackgroundColor = Color.DarkOrange,
                CornerRadius = 5
            };
            addressBackButton.Clicked += btnBackAddress;
            var addressNextButton = new Button
            {
                Text = "Next",
                BackgroundColor = Color.DarkGreen,
                CornerRadius = 5
            };
            addressNextButton.Clicked += btnNextAddress;

            AddressLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(20),
                IsVisible = false,
                Spacing = 10,
                Children =
                {
                    addressTitle,
                    Region,
                    Zone,
                    Woreda,
                    HouseNumber,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Margin = new Thickness(10),
                        Children = { addressBackButton, addressNextButton }
                    }
                }
            };
            #endregion

            #region Illness Information
            var illnessTitle = new Label
            {
                Text = "Illness Information",
                FontSize = 18,
                Margin = new Thickness(5)
            };

            AllergiesFrame = new Frame();
            StyleInputFrame(AllergiesFrame);
            AllergiesPlaceholder = CreatePlaceholderLabel("Explain If any Allergies", LayoutOptions.Start, new Thickness(10, 20, 0, 0));
            Allergies = CreateIllnessEditor();
            Allergies.Focused += Allergies_Focused;
            Allergies.Unfocused += Allergies_Unfocused;
            var allergiesGrid = new Grid
            {
                Children = { AllergiesFrame, AllergiesPlaceholder, Allergies }
            };

            ChronicIllnessFrame = new Frame();
            StyleInputFrame(ChronicIllnessFrame);
            ChronicIllnessPlaceholder = CreatePlaceholderLabel("Explain If any Chronic Illness", LayoutOptions.Start, new Thickness(10, 20, 0, 0));
            ChronicIllness = CreateIllnessEditor();
            ChronicIllness.Focused += Chronic_Focused;
            ChronicIllness.Unfocused += Chronic_Unfocused;
            var chronicIllnessGrid = new Grid
            {
                Children = { ChronicIllnessFrame, ChronicIllnessPlaceholder, ChronicIllness }
            };

            var illnessBackButton = new Button
            {
                Text = "Back",
                BackgroundColor = Color.DarkOrange,
                CornerRadius = 5
            };
            illnessBackButton.Clicked += btnBackIllness;
            var finishButton = new Button
            {
                Text = "Finish",
                BackgroundColor = Color.DarkGreen,
                CornerRadius = 5
            };
            finishButton.Clicked += btnFinishRegistration;

            IllnessLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(20),
                Spacing = 20,
                IsVisible = false,
                Children =
                {
                    illnessTitle,
                    allergiesGrid,
                    chronicIllnessGrid,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Margin = new Thickness(10),
                        Children = { illnessBackButton, finishButton }
                    }
                }
            };
            #endregion

            var scrollView = new ScrollView
            {
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Children = { BasicInfoLayout, AddressLayout, IllnessLayout }
                }
            };

            Content = new ContentView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(10),
                    Children = { headerLayout, scrollView }
                }
            };
        }

        private static EntryOutlined CreateOutlinedEntry(string placeholder)
        {
            var entry = new EntryOutlined();
            entry.SetValue(EntryOutlined.PlaceholderProperty, placeholder);
            entry.SetValue(EntryOutlined.BorderColorProperty, Color.LightGray);
            entry.SetValue(EntryOutlined.PlaceholderColorProperty, Color.Gray);
            return entry;
        }

        private static void StyleInputFrame(Frame frame)
        {
            frame.HasShadow = false;
            frame.BorderColor = Color.LightGray;
            // Android and iOS get different corner radius and padding. Other platforms keep the
            // Frame defaults apart from the zero margin.
            if (Device.RuntimePlatform == Device.Android)
            {
                frame.CornerRadius = 5;
                frame.Padding = new Thickness(5, 0, 5, 0);
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                frame.Padding = new Thickness(8, 0, 8, 0);
            }
            frame.Margin = new Thickness(0);
        }

        private static Label CreatePlaceholderLabel(string text, LayoutOptions verticalOptions, Thickness margin)
        {
            return new Label
            {
                Text = text,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = verticalOptions,
                TextColor = Color.Gray,
                Margin = margin,
                Padding = new Thickness(5, 0)
            };
        }

        private static CustomEditor CreateIllnessEditor()
        {
            var editor = new CustomEditor
            {
                FontSize = 17,
                HeightRequest = 150,
                PlaceholderColor = Color.Gray,
                TextColor = Color.Black,
                Margin = new Thickness(5, 10),
                IsSpellCheckEnabled = false
            };
            editor.SetValue(CustomEditor.CornerRadiusProperty, 10d);
            editor.SetValue(CustomEditor.IsCurvedCornersEnabledProperty, true);
            editor.SetValue(CustomEditor.BorderColorProperty, Color.Transparent);
            return editor;
        }

        private void ClosePage(object sender, EventArgs e)
        {
            // The page is closed with PopModalAsync on the main thread, so it is expected to be
            // shown modally.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PopModalAsync();
            });
        }

        private void btnBasicNext(object sender, EventArgs e)
        {
            // A null Text passes these checks, because only the empty string is rejected. The
            // second condition holds only after Select_BirthDate has renamed the placeholder, so
            // it proves the date popup was opened at least once. Phone number and relation are not
            // required here.
            if (FirstName.Text != "" &&
               LastName.Text != "" &&
                DateOfBirthPlaceHolderLabel.Text != "Date Of Birth*" &&
                GenderPicker.SelectedIndex != -1 &&
                lblDateOfBirth.Text != "Date Of Birth")
            {
                // Hide the current step before showing the next, so only one step is on screen at
                // a time.
                BasicInfoLayout.IsVisible = false;
                AddressLayout.IsVisible = true;
            }
            else
            {
                ErrorLabel.IsVisible = true;
            }
        }

        private void btnBackAddress(object sender, EventArgs e)
        {
            AddressLayout.IsVisible = false;
            BasicInfoLayout.IsVisible = true;
        }

        private void btnNextAddress(object sender, EventArgs e)
        {
            // All four address fields must be non-empty to move on. As above, a null Text is not
            // rejected.
            if(Region.Text != "" &&
                Zone.Text != "" &&
                Woreda.Text != "" &&
                HouseNumber.Text != "")
            {
                AddressLayout.IsVisible = false;
                IllnessLayout.IsVisible = true;
            }
            else
            {
                ErrorLabel.IsVisible = true;
            }
        }

        private void btnFinishRegistration(object sender, EventArgs e)
        {
            var questionnaire = new List<Questionnaire.Questionnaire>();
            #region Allergy Saving
            // Only non-empty text is saved. The blur handler turns empty text back into null, so
            // both cases are skipped.
            if (Allergies.Text != null && Allergies.Text != "")
            {
                bool existing_allergy = false;
                // If the shared list already holds the entry with QuestionnaireId 1 and questionID
                // 102, its answer is overwritten in place. Every match is updated, so duplicates
                // all receive the same text.
                if (Constants.questionnaire != null)
                {
                    foreach (var ques in Constants.questionnaire)
                    {
                        if (ques.QuestionnaireId == 1 && ques.questionID == 102)
                        {
                            existing_allergy = true;
                            ques.answer = Allergies.Text;
                        }
                    }
                }
                // A new entry is queued only when no existing one matched. Going through Finish
                // again then updates that entry instead of adding a second one.
                if (!existing_allergy)
                {
                    questionnaire.Add(new Questionnaire.Questionnaire()
                    {
                        QuestionnaireId = 1,
                        questionID = 102,
                        answer = Allergies.Text
                    });
                }
            }
            #endregion
            #region Chronic Illness Saving
            if (ChronicIllness.Text != null && ChronicIllness.Text != "")
            {
                bool existing_illness = false;
                // Same update-or-append rule as the allergy block, keyed on QuestionnaireId 1 and
                // questionID 103.
                if (Constants.questionnaire != null)
                {
                    foreach (var ques in Constants.questionnaire)
                    {
                        if (ques.QuestionnaireId == 1 && ques.questionID == 103)
                        {
                            existing_illness = true;
                            ques.answer = ChronicIllness.Text;
                        }
                    }
                }
                if (!existing_illness)
                {
                    questionnaire.Add(new Questionnaire.Questionnaire()
                    {
                        QuestionnaireId = 1,
                        questionID = 103,
                        answer = ChronicIllness.Text
                    });
                }
            }
            #endregion

            // Queued entries go into the shared Constants.questionnaire. They stay there after
            // this page closes, so a later pass finds them as existing entries.
            foreach (var q in questionnaire)
            {
                Constants.questionnaire.Add(q);
            }

            // Only entries that have an answer are sent. Unanswered items already in the shared
            // list are left out of the request.
            var filteredQuestionnaire = Constants.questionnaire.Where(x => x.answer != null).ToList();
            // The gender index cannot be -1 here, because the basic step requires a selection
            // before the later steps can be reached. The patient id is null when no character is
            // loaded.
            HelperServices.Register(
                FirstName.Text,
                LastName.Text,
                lblDateOfBirth.Text,
                GenderPicker.Items[GenderPicker.SelectedIndex],
                Region.Text,
                Zone.Text,
                Woreda.Text,
                HouseNumber.Text,
                PhoneNumberEntry.Text,
                filteredQuestionnaire,
                EntryRelation.Text,
                Constants.character?.PatientId);
        }

        private void btnBackIllness(object sender, EventArgs e)
        {
            IllnessLayout.IsVisible = false;
            AddressLayout.IsVisible = true;

        }

        private void Allergies_Focused(object sender, FocusEventArgs e)
        {
            if (Allergies.Text == null)
            {
                AllergiesPlaceholder.Text = "Explain If any Allergies";
            }
            else
            {
                AllergiesPlaceholder.Text = "Allergies";
            }
            // A highlighted border means the editor already has content. An empty editor keeps the
            // plain gray border.
            if (Allergies.Text != "" && Allergies.Text != null)
            {
                AllergiesFrame.BorderColor = Color.FromHex(Constants.primaryColorHex);
                AllergiesPlaceholder.TextColor = Color.Gray;
            }
            else
            {
                AllergiesFrame.BorderColor = Color.Gray;
                AllergiesPlaceholder.TextColor = Color.Gray;
            }
        }

        private void Allergies_Unfocused(object sender, FocusEventArgs e)
        {
            if (Allergies.Text == null || Allergies.Text == "")
            {
                // Empty text is stored as null, so Allergies_Focused shows the long placeholder
                // and Finish skips this field.
                Allergies.Text = null;
                AllergiesFrame.BorderColor = Color.Gray;
                AllergiesPlaceholder.TextColor = Color.Gray;
                AllergiesPlaceholder.Text = "Explain If any Allergies";

            }
            else
            {
                AllergiesPlaceholder.Text = "Allergies";
            }
        }

        private void Chronic_Focused(object sender, FocusEventArgs e)
        {
            if (ChronicIllness.Text == null)
            {
                ChronicIllnessPlaceholder.Text = "Explain If any Chronic Illness";
            }
            else
            {
                ChronicIllnessPlaceholder.Text = "Chronic Illness";
            }
            if (ChronicIllness.Text != "" && ChronicIllness.Text != null)
            {
                ChronicIllnessFrame.BorderColor = Color.FromHex(Constants.primaryColorHex);
                ChronicIllnessPlaceholder.TextColor = Color.Gray;
            }
            else
            {
                ChronicIllnessFrame.BorderColor = Color.Gray;
                ChronicIllnessPlaceholder.TextColor = Color.Gray;
            }
        }

        private void Chronic_Unfocused(object sender, FocusEventArgs e)
        {
            if (ChronicIllness.Text == null || ChronicIllness.Text == "")
            {
                // Empty text is stored as null, for the same reason as in Allergies_Unfocused.
                ChronicIllness.Text = null;
                ChronicIllnessFrame.BorderColor = Color.Gray;
                ChronicIllnessPlaceholder.TextColor = Color.Gray;
                ChronicIllnessPlaceholder.Text = "Explain If any Chronic Illness";

            }
            else
            {
                ChronicIllnessPlaceholder.Text = "Chronic Illness";
            }
        }

        private void GdPicker_IndexChanged(object sender, EventArgs e)
        {
            if (GenderPicker.SelectedIndex != -1)
            {
                GenderFrame.BorderColor = Color.FromHex(Constants.primaryColorHex);
                GenderPlaceHolderLabel.TextColor = Color.Gray;
            }
            else
            {
                GenderFrame.BorderColor = Color.Gray;
                GenderPlaceHolderLabel.TextColor = Color.Gray;
            }
        }

        private void GdPicker_UnFocused(object sender, FocusEventArgs e)
        {
            if (GenderPicker.SelectedIndex == -1)
            {
                GenderFrame.BorderColor = Color.Gray;
                GenderPlaceHolderLabel.TextColor = Color.Gray;
            }
            else
            {
                // Once a gender is chosen, the asterisk is dropped from the label.
                GenderPlaceHolderLabel.Text = "Gender";
            }
        }

        public void Select_BirthDate(object sender, EventArgs args)
        {
            // Changing this text is the marker btnBasicNext uses to tell that a date was picked.
            DateOfBirthPlaceHolderLabel.Text = "Date Of Birth";
            string[] allowedPermissionsIOS = { "Date Picker" };
            Popup.DatePopUp(allowedPermissionsIOS, lblDateOfBirth);
            // The date frame takes its border color from the user theme, unlike the other frames,
            // which use Constants.primaryColorHex.
            DateOfBirthFrame.BorderColor = Color.FromHex(DataAccess.getUserTheme());
        }

        #region EntryValidations

        private void TextBox_Unfocused(object sender, FocusEventArgs e)
        {
            if(PhoneNumberEntry.Text != null && PhoneNumberEntry.Text != "")
            {
                // A filled phone entry gets a light border and the asterisk label. An empty one
                // reverts to the gray border and the plain label.
                EntryFrame.BorderColor = Color.FromHex("#ebebeb");
                PlaceHolderLabel.Text = "Phone Number*";

            }
            else
            {
                EntryFrame.BorderColor = Color.Gray;
                PlaceHolderLabel.Text = "Phone Number";
            }

        }

        private void TextBox_Focused(object sender, FocusEventArgs e)
        {
            CountryCodeLabel.IsVisible = true;
            // Numbers that do not start with "09" are rebuilt through the Ethiopian ("ET")
            // as-you-type formatter. Existing spaces are skipped so the formatter sees digits
            // only.
            if (PhoneNumberEntry.Text == null || !PhoneNumberEntry.Text.StartsWith("09"))
            {
                var formatter = new PhoneNumbers.AsYouTypeFormatter("ET");
                if (PhoneNumberEntry.Text == null || PhoneNumberEntry.Text == "")
                {
                    formatter.Clear();
                }
                // The Text is rewritten after each digit, so it ends up holding the formatter's
                // output for the full input. An empty input leaves the Text unchanged.
                var temp = "#";
                var text = PhoneNumberEntry.Text ?? "";
                foreach (var i in text)
                {
                    if (i != ' ')
                    {
                        temp = formatter.InputDigit(i);
                        PhoneNumberEntry.Text = temp;
                    }
                }
            }
            else
            {
                // For numbers starting with "09", spaces are stripped, and ten or more characters
                // are regrouped as 2, 3 and the rest. For example, "0911234567" becomes "09 112
                // 34567".
                PhoneNumberEntry.Text = PhoneNumberEntry.Text.Replace(" ", "");
                if (PhoneNumberEntry.Text.Length >= 10)
                {
                    // Fewer than 10 characters are left unspaced. This length guard keeps
                    // Substring(5) in range.
                    var filtered = PhoneNumberEntry.Text.Substring(length: 2, startIndex: 0);
                    var filtered2 = PhoneNumberEntry.Text.Substring(length: 3, startIndex: 2);
                    var filtered3 = PhoneNumberEntry.Text.Substring(startIndex: 5);
                    PhoneNumberEntry.Text = filtered + " " + filtered2 + " " + filtered3;
                }
            }
        }
        #endregion
        public void OnRelationSelected(object sender, SelectionChangedEventArgs args)
        {
            if (args.CurrentSelection.Count > 0)
            {
                var variable = args.CurrentSelection;
                // The first selected item is treated as a LookupModelDto, since SelectionMode is
                // Single.
                dynamic relation = variable.FirstOrDefault();
                LookupModelDto selectedRelation = relation as LookupModelDto;
                // Copying the description into the entry also raises RelationEntryChanged.
                EntryRelation.Text = selectedRelation.Description;

                // _previousItem is the one relation marked IsSelected. The old mark is cleared
                // before the new one is set, so at most one item shows as selected.
                if (_previousItem != selectedRelation)
                {
                    if (_previousItem != null)
                    {
                        _previousItem.IsSelected = false;
                    }
                    _previousItem = selectedRelation;
                    _previousItem.IsSelected = true;
                }
            }
        }

        private void RelationEntryChanged(object sender, TextChangedEventArgs e)
        {
            // Typed text in "Other Relation" replaces any chosen relation and disables the list.
            // EntryRelation.Text is what gets registered either way.
            if(EntryRelation.Text != null && EntryRelation.Text != "")
            {
                if (_previousItem != null)
                {
                    _previousItem.IsSelected = false;
                    _previousItem = null;
                }
                RelationsView.IsEnabled = false;
            }
            else if(_previousItem == null)
            {
                RelationsView.IsEnabled = true;
            }
        }

    }
}
