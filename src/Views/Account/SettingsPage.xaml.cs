/*
 * Code-behind for a settings screen. It fills a profile header from values in secure storage,
 * builds a fixed menu list bound to a layout, and sends taps on menu items to pushed pages or the
 * system browser. The constructor loads the header and menus once, and OnAppearing reloads the
 * header each time the page shows. Menu Id strings are the only link between setMenus and
 * OnSettingSelected.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenteTo.Services;

namespace ZenteTo.Views.Account {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage {
        public string privacyUrl = App.PrivacyPolicyURL;
        public string termsUrl = App.TermsOfUseURL;
        List<Menu> Menus = new List<Menu>();

        public SettingsPage() {
            InitializeComponent();
            setHeaderProfileData();
            setMenus();
        }
        /// <summary>
        /// Reads the four stored values one after another. The header shows only when both FullName
        /// and PhoneNumber are present. Card number and image are optional.
        /// </summary>
        public async void setHeaderProfileData() {
            var FullName = await SecureStorage.GetAsync("FullName");
            var PhoneNumber = await SecureStorage.GetAsync("PhoneNumber");
            var CardNumber = await SecureStorage.GetAsync("CardNumber");
            var ImageLink = await SecureStorage.GetAsync("ImageLink");

            if (FullName == null || PhoneNumber == null) {
                headerProfileLayout.IsVisible = false;
            } else {
                headerProfileLayout.IsVisible = true;
                lblFullName.Text = FullName;
                lblPhoneNumber.Text = PhoneNumber;
                lblCardNumber.Text = CardNumber;

                // A null or empty ImageLink leaves whatever image source the profile view already
                // has.
                if (!string.IsNullOrEmpty(ImageLink)) {
                    profile.Source = ImageLink;
                }
            }



        }
        protected override void OnAppearing() {
            // Sets the status bar to the app resource PrimaryDarkColor through a platform service,
            // then refreshes the header from storage.
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["PrimaryDarkColor"]);
            setHeaderProfileData();
            base.OnAppearing();
        }
        /// <summary>
        /// Menus is never cleared, so each call appends another five entries. Every Id here must
        /// match a branch in OnSettingSelected.
        /// </summary>
        public void setMenus() {
            Menus.Add(new Menu {
                Id = "Account",
                Title = "Account Settings"
            });
            Menus.Add(new Menu {
                Id = "ChangePassword",
                Title = "Change Password"
            });
            Menus.Add(new Menu {
                Id = "Privacy",
                Title = "Privacy Policy"
            });
            Menus.Add(new Menu {
                Id = "Terms",
                Title = "Terms Of Use"
            });
            Menus.Add(new Menu {
                Id = "About",
                Title = "About Us"
            });


            BindableLayout.SetItemsSource(listMenus, Menus);
        }

        /// <summary>
        /// Opens the Shell flyout menu.
        /// </summary>
        void FlyOutOpener(object sender, EventArgs e) {
            Shell.Current.FlyoutIsPresented = true;
        }
        /// <summary>
        /// Takes the tapped Menu from the CommandParameter of the sender's first gesture
        /// recognizer. That recognizer must be a TapGestureRecognizer, or the cast throws. An Id
        /// with no matching branch does nothing.
        /// </summary>
        private async void OnSettingSelected(object sender, EventArgs e) {
            var layout = sender as StackLayout;
            if (layout.GestureRecognizers.Count > 0) {
                var menu = (Menu)((TapGestureRecognizer)layout.GestureRecognizers[0]).CommandParameter;

                if (menu != null) {
                    if (menu.Id == "Account") {
                        await Navigation.PushAsync(new AccountPage());
                    } else if (menu.Id == "ChangePassword") {
                        await Navigation.PushAsync(new ChangePasswordPage());
                    } else if (menu.Id == "Privacy") {
                        // Opening the browser can throw, for example when no browser is installed.
                        // The exception is caught and shown to the user as an alert.
                        try {
                            await Browser.OpenAsync(privacyUrl, BrowserLaunchMode.SystemPreferred);
                        } catch (Exception f) {
                            await DisplayAlert("", "An unexpected error occured. No browser may be installed on the device.", "Ok");
                        }
                    } else if (menu.Id == "Terms") {
                        try {
                            await Browser.OpenAsync(termsUrl, BrowserLaunchMode.SystemPreferred);
                        } catch (Exception f) {
                            await DisplayAlert("", "An unexpected error occured. No browser may be installed on the device.", "Ok");
                        }
                    } else if (menu.Id == "About") {
                        await Navigation.PushAsync(new AboutPage());
                    }
                }
            }
        }
    }
}
