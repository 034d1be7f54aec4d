/*
 * Builds the add-family-member form in code as three stacked steps in one scroll view: basic
 * information, address and illness. Only the basic step starts visible, and the Next, Back and
 * Finish buttons hand off to handlers. Bordered inputs are built by layering a styled frame, a
 * white placeholder label and a borderless input in the same grid cell. The helper methods at the
 * end keep those layers consistent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZenteTo.Controls;
using ZenteTo.Models;
using ZenteTo.Renderer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Essentials.Permissions;

namespace ZenteTo.Views.SponserDependant
{
    public partial class AddFamilyMemberPage : ContentPage
    {
        private StackLayout BasicInfoLayout;
        private EntryOutlined FirstName;
        private EntryOutlined LastName;
        private Frame EntryFrame;
        /// <summary>
        /// Overlays the phone frame at the left. Focus handlers on PhoneNumberEntry pair it with
        /// the hidden CountryCodeLabel.
        /// </summary>
        private Label PlaceHolderLabel;
        private Label CountryCodeLabel;
        /// <summary>
        /// Its 55-unit left margin leaves room for the "+251" label drawn in the same cell.
        /// </summary>
        private BorderlessEntry PhoneNumberEntry;
        private Frame GenderFrame;
        private Label GenderPlaceHolderLabel;
        private CustomPicker GenderPicker;
        private Frame DateOfBirthFrame;
        private Label DateOfBirthPlaceHolderLabel;
        private Label lblDateOfBirth;
        private CollectionView RelationsView;
        private EntryOutlined EntryRelation;
        /// <summary>
        /// Hidden until the basic step's Next handler decides to show it.
        /// </summary>
        private Label ErrorLabel;
        /// <summary>
        /// Starts hidden, like IllnessLayout, so only the basic step shows at first.
        /// </summary>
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
            RelationsView.ItemTemplate = CreateRelationItemTemplate();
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

        /// <summary>
        /// Sets placeholder text, a light gray border and gray placeholder colour through the
        /// control's bindable properties, so every outlined field looks the same.
        /// </summary>
        private static EntryOutlined CreateOutlinedEntry(string placeholder)
        {
            var entry = new EntryOutlined();
            entry.SetValue(EntryOutlined.PlaceholderProperty, placeholder);
            entry.SetValue(EntryOutlined.BorderColorProperty, Color.LightGray);
            entry.SetValue(EntryOutlined.PlaceholderColorProperty, Color.Gray);
            return entry;
        }

        /// <summary>
        /// Styles the frame that sits underneath a placeholder label and an input in one grid cell,
        /// giving those layers a visible border.
        /// </summary>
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
            // Applied on every platform, so the frame lines up exactly with the other layers in
            // the grid.
            frame.Margin = new Thickness(0);
        }

        /// <summary>
        /// The label sits over its frame in the same grid cell. Centre alignment suits the
        /// single-line fields, while the editors pass Start with a 20-unit top margin.
        /// </summary>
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

        /// <summary>
        /// Gives both illness editors the same 150-unit height and a transparent border, leaving
        /// the surrounding frame to draw the visible outline.
        /// </summary>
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
    }
}
