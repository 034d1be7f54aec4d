/*
 * Builds the splash screen in code, runs a short logo animation, then decides which page the app
 * opens on. When the page appears it checks the connection, compares the installed version with
 * the limits the backend returns, and routes on the login state kept in SecureStorage under
 * "logged", "UserId" and "token". A failed connection check shows a message and a Retry button,
 * and Retry replaces the main page with a new SplashPage so the whole sequence runs again. Errors
 * outside the version check clear stored data and open WelcomePage.
 */
using Newtonsoft.Json.Linq;
using ZenteTo.Models;
using ZenteTo.Services;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Account
{
    public class Menu
    {
        public string Id { get; set; }
        public string Title { get; set; }
    }
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashPage : ContentPage
    {
        /// <summary>
        /// Kept as fields because OnAppearing animates the logo and turns the label and button on
        /// after a failed connection check.
        /// </summary>
        Image splashImage;
        Label noConnectionLabel;

        private Button retryButton;
        /// <summary>
        /// Each SplashPage has its own instance, so a retry also gets a new one.
        /// </summary>
        private ApiServices _apiServices = new ApiServices();
        public SplashPage()
        {
            // Retry wraps this page in a NavigationPage, so the bar is hidden to keep the splash
            // full screen.
            NavigationPage.SetHasNavigationBar(this, false);
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor(Color.White);
            AbsoluteLayout absoluteLayoutSplash = new AbsoluteLayout();

            splashImage = new Image { Source = "sample_logo.png", WidthRequest = 200 };

            retryButton = new Button() { Text = "Retry", CornerRadius=10, BackgroundColor = Color.FromHex("#4878bb"), TextColor=Color.White, WidthRequest = 100, HorizontalOptions=LayoutOptions.Center, Margin = 10 };
            // Hidden until the connection check fails, along with the label below.
            retryButton.IsVisible = false;

            noConnectionLabel = new Label()
            {
                Text = "Connection Failed! Check your connection and try agian.",
                TextColor = Color.DarkRed,
                Margin = 10,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            } ;
            noConnectionLabel.IsVisible = false;


            retryButton.Clicked += RetryButtonClicked;

            

            StackLayout splashStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };
            splashStackLayout.Children.Add(splashImage);
            splashStackLayout.Children.Add(noConnectionLabel);
            splashStackLayout.Children.Add(retryButton);

            // A proportional position of 0.5, 0.5 centres the stack, and AutoSize lets it take the
            // size of its children.
            AbsoluteLayout.SetLayoutFlags(splashStackLayout, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(splashStackLayout, new Rectangle(0.5, 0.5,
                                                                   AbsoluteLayout.AutoSize,
                                                                   AbsoluteLayout.AutoSize));
            absoluteLayoutSplash.Children.Add(splashStackLayout);
            this.BackgroundColor = Color.White;
            Content = absoluteLayoutSplash;
        }

        /// <summary>
        /// A new page replaces the current one, so OnAppearing runs again with the animation, the
        /// connection check and the routing.
        /// </summary>
        private void RetryButtonClicked(object sender, EventArgs e)
        {
            Application.Current.MainPage = new NavigationPage(new SplashPage());
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The image starts at scale 1, so this call only holds for 3 seconds; with the shrink
            // and return the animation takes 6.2 seconds before any network call.
            await splashImage.ScaleTo(1, 3000);
            await splashImage.ScaleTo(0.9, 2000, Easing.Linear);
            await splashImage.ScaleTo(1, 1200, Easing.Linear);
            try
            {
                bool isConnected = await _apiServices.CheckConnection();
                // Shows the failure label and Retry, and stops here; only Retry leaves this page.
                if (!isConnected)
                {
                    noConnectionLabel.IsVisible = true;
                    retryButton.IsVisible = true;
                    return;
                }

                var AppVision = AppInfo.VersionString;
                try
                {
                    // The backend gives versions as numbers, so only the first two parts of the
                    // version string are compared, read with a '.' whatever the device's language:
                    // "1.2.3" is 1.2. "1.10" parses as 1.1, so it compares below "1.9".
                    float thisAppversion = float.Parse(string.Join(".", AppVision.Split('.').Take(2)), System.Globalization.CultureInfo.InvariantCulture);
                    // Any failure in parsing or in this request is swallowed by the empty catch
                    // below, so startup goes on to the login check.
                    AppVersion appVersionCheck = await _apiServices.GetPatientAppVersion();
                    if (appVersionCheck != null)
                    {
                        // Forced update: both limits are above this version. Example: app 1.2,
                        // current 1.4, minimum 1.3 goes here; minimum 1.2 goes to the optional
                        // branch because 1.2 <= 1.2; current 1.2 or lower shows nothing.
                        if (appVersionCheck.CurrentVersion > thisAppversion && appVersionCheck.AllowedMinimumVersion > thisAppversion)
                        {
                            await DisplayAlert("App Outdated", "Your current version of app is outdated. Please updated to latest version to proceed.", "Update Now");

                            if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                            {
                                await Browser.OpenAsync(appVersionCheck.AndroidUrl, BrowserLaunchMode.SystemPreferred);

                            }
                            else if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                            {
                                await Browser.OpenAsync(appVersionCheck.IOSUrl, BrowserLaunchMode.SystemPreferred);
                            }

                            // The process ends after the store page opens, so an outdated build
                            // cannot reach login. On a platform that is neither Android nor iOS it
                            // ends without opening anything.
                            System.Diagnostics.Process.GetCurrentProcess().Kill();

                        }
                        else if (appVersionCheck.CurrentVersion > thisAppversion && appVersionCheck.AllowedMinimumVersion <= thisAppversion)
                        {
                            var DialogResult = await DisplayAlert("New Version Available", "New version is available on store now. Please update to new version to use updated features.", "Update Now", "Later");
                            if (DialogResult == true)
                            {
                                if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                                {
                                    await Browser.OpenAsync(appVersionCheck.AndroidUrl, BrowserLaunchMode.SystemPreferred);

                                }
                                else if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                                {
                                    await Browser.OpenAsync(appVersionCheck.IOSUrl, BrowserLaunchMode.SystemPreferred);
                                }
                            }

                        }

                    }
                }
                catch
                {

                }




                // Checking user token if there already
                var logged = await SecureStorage.GetAsync("logged");
                // Both the "true" flag and a stored UserId are needed to skip the welcome page.
                var Id = await SecureStorage.GetAsync("UserId");
                if (logged == "true" && Id != null)
                {
                    noConnectionLabel.IsVisible = false;
                    retryButton.IsVisible = false;

                    var token = await SecureStorage.GetAsync("token"); // token Retrive;  

                    var handler = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler();
                    // The token is only decoded here, not validated. A missing or malformed token
                    // throws, and the outer catch then clears stored data.
                    var jsonToken = handler.ReadToken(token);

                    var tokenS = jsonToken as System.IdentityModel.Tokens.Jwt.JwtSecurityToken;

                    // First throws when there is no unique_name claim, which also ends in the
                    // outer catch.
                    string userId = tokenS.Claims.First(claim => claim.Type == "unique_name").Value;
                    if (Id != userId) // Different user logged in before on same device. If same user logged in and close app just ignore it.
                    {
                        // Clears all stored state and stops the hub before the new user reaches
                        // the welcome page.
                        Application.Current.Properties.Clear();
                        Preferences.Clear();
                        SecureStorage.RemoveAll();
                        await HubService.StopHub();
                        Application.Current.MainPage = new NavigationPage(new WelcomePage());
                    }
                    else
                    {
                        // ValidTo is in UTC, so it is compared with UtcNow. Only an expired token
                        // triggers a refresh, which sends the stored Id and the old token.
                        if (tokenS.ValidTo < DateTime.UtcNow)
                        {
                            var refreToken = await _apiServices.RefreshTokenAsync(Id, token);
                            if (refreToken != null)
                            {
                                await SecureStorage.SetAsync("token", refreToken);
                            }
                            else
                            {
                                Application.Current.Properties.Clear();
                                Preferences.Clear();
                                SecureStorage.RemoveAll();
                                await HubService.StopHub();
                                Application.Current.MainPage = new NavigationPage(new WelcomePage());
                                // Returns so that a failed refresh never reaches AppShell.
                                return;
                            }
                        }

                        // Registered before AppShell is built, so its pages can resolve the store
                        // through DependencyService.
                        DependencyService.Register<MockDataStore>();
                        Application.Current.MainPage = new AppShell();


                    }
                }
                else
                {

                    // With no stored login the welcome page opens and stored data is left as it
                    // is.
                    Application.Current.MainPage = new NavigationPage(new WelcomePage());
                }
            }
            catch
            {
                // Any error in the connection check or the login routing ends here. Stored data is
                // cleared as on logout but the hub is not stopped.
                Application.Current.Properties.Clear();
                Preferences.Clear();
                SecureStorage.RemoveAll();
          
                Application.Current.MainPage = new NavigationPage(new WelcomePage());
            }
        }
    }
}
