/*
 * Sets up the app's shared links and the EMR API base address, and shows a splash page in a
 * navigation page on start. The constructor starts a remote config lookup that can replace the
 * default base address. DoBack turns the current navigation and Shell state into a numeric
 * back-button result.
 */
using Newtonsoft.Json;
using ZenteTo.Helper;
using ZenteTo.Views.Account;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo
{
    public partial class App : Application
    {
        public static string PrivacyPolicyURL = "https://www.privacypolicies.com/live/8f39a1e9-e06f-40d0-9c7e-98ab762549c0";
        private string configUrl = "https://www.clinic.example/urls_config.json";

        public static string TermsOfUseURL = "https://www.privacypolicies.com/live/b1df4970-343b-4f41-b865-a5d39780192a";

        public static string RegistrationVideoLink = "https://youtu.be/jwpYim-34Gk";

        public static string pdcUrl = "https://portal.partner.example";

        public static string baseUrl = "https://emr.clinic.example/api/1.7";

        public App()
        {
            // The returned task isn't awaited, so construction continues at once and baseUrl keeps
            // its default until the lookup finishes and its probe succeeds.
            RetrieveBaseURL();
            InitializeComponent();

        }
        protected override void OnStart()
        {

            MainPage = new NavigationPage(new SplashPage());
        }

        /// <summary>
        /// Always returns true; an error anywhere in the fetch, parse or probe is logged and leaves
        /// baseUrl unchanged.
        /// </summary>
        public async Task<bool> RetrieveBaseURL()
        {
            try
            {
               using HttpClientHandler clientHandler = new HttpClientHandler();
               using HttpClient client = new HttpClient(clientHandler);
                var content = JsonConvert.DeserializeObject<ConfigData>(await client.GetStringAsync(configUrl));
                var resultUrl = content.EMRBaseUrl;

            // The configured address is adopted only if its "/login" endpoint answers with a 2xx
            // status.
            if ((await client.GetAsync(resultUrl + "/login")).IsSuccessStatusCode)
            {
                baseUrl = resultUrl;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error fetching or parsing config data: " + ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Returns 0 when pages are pushed on the stack, 1 when it switched or reset tabs itself,
        /// and 2 otherwise.
        /// </summary>
        public int DoBack()
        {
            try
            {
                if (Application.Current.MainPage.Navigation.NavigationStack.Count > 1)
                {
                    return 0;
                }
                else if (Shell.Current.CurrentItem.Title != "Home")
                {
                    Shell.Current.CurrentItem = Shell.Current.Items[0];
                    return 1;
                }
                else if (Xamarin.Essentials.Preferences.Get("tabindex", -1) > 0)
                {
                    MessagingCenter.Send(this, "tabreset", "");
                    return 1;
                }

                return 2;
            }
            catch { }

            // Any exception, such as Shell.Current being null, ends here with 2.
            return 2;
        }
        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        private class ConfigData
        {
            /// <summary>
            /// Maps the config JSON key "emr-base-url" onto this property.
            /// </summary>
            [JsonProperty("emr-base-url")]
            public string EMRBaseUrl { get; set; }
        }
    }
}
