/*
 * Exercises dashboard navigation, medical-service requests and how they are passed between HCPs,
 * place search with its saved history, request history paging and visit feedback. Requests are
 * made through the UI or through the app's ApiServices client and then inspected as
 * Server.ServiceRequest rows, with Newest taking the highest id. The request success page keeps
 * polling the server after a test ends, so tests detach their requests with Forget. Private page
 * fields are set through reflection to shorten the waits between polls.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using ZenteTo.Host;
using ZenteTo.Services;
using ZenteTo.Views.Home;
using ZenteTo.Views.Service;
using ZenteTo.Views.Services;

namespace ZenteTo.Tests
{
    [Collection("Phone")]
    public class RequestTests : System.IDisposable
    {
        const string Demo = "00000000-0000-0000-0000-000000000001";
        const string Hana = "00000000-0000-0000-0000-000000000002";
        /// <summary>
        /// Appends n to a fixed prefix; Hcp(1) and Hcp(2) are the ids compared with HcpUserId and
        /// RejectedHcps.
        /// </summary>
        static string Hcp(int n) => "00000000-0000-0000-0000-0000000000a" + n;
        readonly PhoneFixture phone;
        readonly Server.State state = Server.ServerHost.StateOf(AppStart.Server);
        readonly ApiServices api = new ApiServices();

        public RequestTests(PhoneFixture phone) => this.phone = phone;

        public void Dispose() => phone.AssertNoUiErrors();

        void SignIn() => phone.SignIn();

        /// <summary>
        /// Null when no alert has been shown yet.
        /// </summary>
        string Alert => phone.LastAlert?.Message;

        /// <summary>
        /// Exact match after trimming, so a longer text that merely contains this one does not
        /// count.
        /// </summary>
        bool Shows(string text) => phone.Get(() => Screen.Walk(phone.Page).Any(e => Screen.TextOf(e)?.Trim() == text));

        /// <summary>
        /// Highest Id rather than list position, so it is the request made last.
        /// </summary>
        Server.ServiceRequest Newest => state.Read(() => state.ServiceRequests.OrderBy(r => r.Id).Last());

        // The success page keeps polling after the test; once the request is no longer the user's, the
        // polling stops quietly. It stays listed, so a later request never takes its number.
        void Forget(Server.ServiceRequest request) => state.Change(() => request.PatientUserId = request.RequesterUserId = "");

        // What the dialer stand-in prints while the command runs.
        string Dial(string command)
        {
            // Everything printed during the command is returned, and the dialer's lines are found
            // with Contains.
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try { phone.Do(command); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        // CreateServiceRequest through the app's client (the app's models share their names with the
        // Server's copies, hence the target-typed news and dynamic).
        dynamic Request(double lat, double lng) =>
            api.CreateServiceRequest(new()
            {
                medicalServiceRequest = new() { MedicalServiceId = 1, PatientUserId = Demo, PatientLatitude = lat, PatientLongitude = lng },
                NumberOfVisit = 1,
            }).Result;

        // The history from the Services tab, all of it shown.
        void OpenHistory()
        {
            // Taps "See More" while its button is visible, so the whole history is on the page
            // before an entry is tapped.
            phone.Do("tap history.png");
            while (phone.Get(() => phone.Find<Button>("btnSeeMore").IsVisible))
                phone.Do("tap \"See More\"");
        }

        [Fact]
        public void DashboardTilesAndTabsOpenAndBackReturnsToTheFirstTab()
        {
            SignIn();
            // Each dashboard tile paired with the page type it must open.
            var tiles = new (string Title, Type Page)[]
            {
                ("Wellness Packages", typeof(WellnessPackagesPage)), ("Eldery Care", typeof(HomeCarePackagesPage)),
                ("Medical Services", typeof(MedicalServiceCategoriesPage)), ("Family members", typeof(Views.DashboardMenus.FamilyMembersMenuPage)),
                ("Beneficiary", typeof(Views.DashboardMenus.BeneficiariesPage)), ("Appointments", typeof(Views.DashboardMenus.AppointmentMenuPage)),
            };
            foreach (var tile in tiles)
            {
                phone.Do("tap \"" + tile.Title + "\"");
                // Closes any popup a tile opens, so phone.Page is the pushed page and not the
                // popup.
                phone.Run(() => PopupNavigation.Instance.PopAllAsync());
                Assert.IsType(tile.Page, phone.Page);
                phone.Do("back");
            }
            foreach (var tab in new[] { "Services", "Notifications", "Wallet" })
            {
                phone.Do("tab " + tab);
                // Each tab must show its own title, and back must return to the dashboard rather
                // than to the tab before.
                Assert.Equal(tab, phone.Page.Title);
                phone.Do("back");
                Assert.IsType<DashboardPage>(phone.Page);
            }
        }

        [Fact]
        public void DashboardShowsThePromotions()
        {
            SignIn();
            var banners = phone.Get(() => phone.Find<PanCardView.CarouselView>("bannersCarousel").ItemsSource.Cast<dynamic>().Select(b => (string)b.ImageUrl).ToList());
            // Banner URLs are absolute; cutting App.baseUrl off leaves the server-relative paths.
            Assert.Equal(new[] { "/Images/promos/promo1.png", "/Images/promos/promo2.png" },
                banners.Select(b => b.Substring(App.baseUrl.Length)));
        }

        [Fact]
        public void MedicalServicesTileBrowsesCategoriesToARequest()
        {
            SignIn();
            phone.Do("tap \"Medical Services\"");
            phone.Do("tap \"Check-ups\"");
            Assert.True(Shows("Blood Sample Collection"));
            phone.Do("tap \"Request Now\"");
            Assert.Equal("Blood Pressure Check", phone.Find<Label>("Name").Text);
        }

        [Fact]
        public void ServicesTabShowsServicesPlansCallNumbersAndActiveCount()
        {
            SignIn();
            phone.Do("tab Services");
            // The Services tab's request carousel lists six services.
            Assert.Equal(6, phone.Get(() => phone.Find<PanCardView.CarouselView>("requestList").ItemsSource.Count));
            Assert.NotEmpty(phone.Get(() => phone.Find<PanCardView.CarouselView>("subscriptionList").ItemsSource.Cast<object>()));
            // At least two, since earlier tests in the collection can leave further active
            // requests.
            Assert.True(int.Parse(phone.Find<Label>("ActiveRequestCount").Text) >= 2);
            phone.Do("tap \"Call Us\"");
            Assert.Contains("[dialer] +251-911000200", Dial("tap \"+251-911000200\""));
        }

        [Fact]
        public void RequestForYourselfAtTheDevicePositionGoesToTheNearestHcp()
        {
            SignIn();
            phone.Do("tab Services");
            phone.Do("tap \"Request Now\"");
            // With no text, the command empties the field, so the first attempt is refused.
            phone.Do("type NumberOfVisit");
            phone.Do("tap \"For yourself\"");
            Assert.Equal("Please enter the number of visits.", Alert);
            phone.Do("answer Ok");
            phone.Do("type NumberOfVisit 2");
            phone.Do("tap \"For yourself\"");

            Assert.IsType<RequestSuccessPage>(phone.Page);
            // The success page puts three pins on the map.
            Assert.Equal(3, phone.Get(() => phone.Find<Xamarin.Forms.GoogleMaps.Map>("map").Pins.Count));
            var request = Newest;
            Assert.Equal((Demo, 2, Hcp(1)), (request.PatientUserId, request.NumberOfVisit, request.HcpUserId));
            // Compared to four decimals, the request carries the device's latitude.
            Assert.Equal(9.0108, request.PatientLatitude, 4);
            Forget(request);
        }

        [Fact]
        public void PollingPassesTheRequestOnUntilNoHcpIsLeft()
        {
            SignIn();
            // Leaving the page with back stops its polling.
            var before = Newest.Id;
            phone.Run(() =>
            {
                var page = new RequestSuccessPage(new() { MedicalServiceId = 1, Name = "Injection" }, Demo, null, null, null, -1, 1);
                // A six-second refresh; leaving at once and waiting seven seconds shows that no
                // refresh ran after back.
                typeof(RequestSuccessPage).GetField("WaitingRefreshSeconds", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, 6);
                phone.Page.Navigation.PushAsync(page);
            });
            phone.Do("back");
            phone.Do("wait 7");
            var left = state.Read(() => state.ServiceRequests.Single(r => r.Id > before));
            // The request exists but was never passed on: no rejected HCP and no dialog.
            Assert.Empty(state.Read(() => left.RejectedHcps.ToList()));
            Assert.Null(phone.Phone.Dialogs.Top);
            Forget(left);

            phone.Run(() =>
            {
                var page = new RequestSuccessPage(new() { MedicalServiceId = 1, Name = "Injection" }, Demo, null, null, null, -1, 1);
                // No 45 seconds between refreshes here.
                typeof(RequestSuccessPage).GetField("WaitingRefreshSeconds", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, 0);
                phone.Page.Navigation.PushAsync(page);
            });
            // Waits until the UI has no pending work, so the polling has run to its end.
            phone.Phone.Ui.WaitIdle();

            Assert.StartsWith("Unable to find online nearby HCP for your request. Your request is recorded", Alert);
            // Both HCPs were passed over in order and none holds the request.
            Assert.Equal(new[] { Hcp(1), Hcp(2) }, Newest.RejectedHcps);
            Assert.Null(Newest.HcpUserId);
        }

        [Fact]
        public void FamilyMemberRequestFindsThePlaceAndKeepsRecentSearches()
        {
            SignIn();
            phone.Do("tab Services");
            phone.Do("tap \"Request Now\"");
            phone.Do("tap \"For Family Member\"");
            phone.Do("tap \"Sara Abebe\"");
            // A reply for text that was typed over since is dropped.
            phone.Run(() => { var bar = (SearchBar)phone.Phone.Commands.Named("SearchBar"); bar.Text = "bole"; bar.Text = "bo"; });
            Assert.False(Shows("Bole Medhanialem"));
            phone.Do("type SearchBar bo");
            Assert.False(Shows("Bole Medhanialem"));
            phone.Do("type SearchBar bole");
            phone.Do("select list 0");
            // The picked place's id is saved under "search_history", which the next visit uses to
            // show it.
            Assert.Contains("place-bole-medhanialem", Preferences.Get("search_history", ""));
            // The first pin sits at the picked place's latitude, which the request then carries.
            Assert.Equal(8.996, phone.Get(() => phone.Find<Xamarin.Forms.GoogleMaps.Map>("map").Pins[0].Position.Latitude));
            phone.Do("tap Confirm");

            Assert.IsType<RequestSuccessPage>(phone.Page);
            var request = Newest;
            Assert.Equal((1, 8.996, Hcp(1)), (request.FamilyMemberId, request.PatientLatitude, request.HcpUserId));
            Forget(request);

            phone.Do("back");
            phone.Do("tap \"Request Now\"");
            phone.Do("tap \"For Family Member\"");
            phone.Do("tap \"Sara Abebe\"");
            // Reopening the search with no text shows the saved place.
            Assert.True(Shows("Bole Medhanialem"));
            // The search box's cancel button leaves no text: the history shows.
            phone.Do("type SearchBar bol");
            // Setting Text to null, as the cancel button does, must bring the history back.
            phone.Run(() => ((SearchBar)phone.Phone.Commands.Named("SearchBar")).Text = null);
            Assert.True(Shows("Bole Medhanialem"));
            phone.Do("tap Clear");
            Assert.False(Shows("Bole Medhanialem"));
            // Clear removes the preference key itself, not just its entries.
            Assert.Null(Preferences.Get("search_history", null));
        }

        [Fact]
        public void DependantRequestFarFromEveryHcpStaysPending()
        {
            SignIn();
            phone.Do("tab Services");
            phone.Do("tap \"Request Now\"");
            phone.Do("tap \"For Dependant\"");
            phone.Do("tap \"Hana Tesfaye\"");
            phone.Do("type SearchBar sendafa");
            // Confirm before the place is looked up sends nothing.
            var requests = state.Read(() => state.ServiceRequests.Count);
            phone.Run(() =>
            {
                var list = (ListView)phone.Phone.Commands.Named("list");
                object Field(string name) => typeof(SearchLocationPage).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(phone.Page);
                // Builds the confirm page with the first listed result, the search page's
                // medicalService field, the dependant's id, -1 and 1, then confirms at once.
                var page = (ConfirmLocationPage)Activator.CreateInstance(typeof(ConfirmLocationPage), list.ItemsSource.Cast<object>().First(), Field("medicalService"), Hana, -1, 1);
                phone.Page.Navigation.PushAsync(page);
                ((IButtonController)Screen.Walk(page).OfType<Button>().First(b => b.Text == "Confirm")).SendClicked();
            });
            Assert.IsType<ConfirmLocationPage>(phone.Page);
            Assert.Equal(requests, state.Read(() => state.ServiceRequests.Count));
            phone.Do("back");
            // After back the place is chosen properly, so this confirm does send a request.
            phone.Do("select list 0");
            phone.Do("tap Confirm");

            Assert.Equal("Unable to find active Health care provider in your dependants nearby. We will assign and contact you as soon as available. Thank you.", Alert);
            var request = Newest;
            // A dependant's request stays Pending with no HCP, requested by Demo on the
            // dependant's behalf.
            Assert.Equal((Hana, Demo, "Pending", (string)null), (request.PatientUserId, request.RequesterUserId, request.Status.ToString(), request.HcpUserId));
        }

        [Fact]
        public void TheDistanceFromAPlaceToItselfIsZero() =>
            Assert.Equal(0, Helper.CoordinatesDistanceExtensions.DistanceTo(new Helper.Coordinates(8.9029, 38.7613), new Helper.Coordinates(8.9029, 38.7613)));

        [Fact]
        public void HistoryShowsTenAtATimeWithSeeMore()
        {
            SignIn();
            // Eight more requests make the history longer than one page of ten, whatever earlier
            // tests added.
            for (int i = 0; i < 8; i++)
                Assert.NotNull(Request(9.02, 38.76));
            var total = api.GetListOfRequestHistory().Result.Count;
            phone.Do("tab Services");
            phone.Do("tap history.png");
            int Shown() => phone.Get(() => phone.Find<StackLayout>("listRequests").Children.Count);

            Assert.Equal(10, Shown());
            phone.Do("tap \"See More\"");
            // "See More" adds up to ten rows; Math.Min covers a history shorter than twenty.
            Assert.Equal(Math.Min(total, 20), Shown());
        }

        [Fact]
        public void AcceptedRequestShowsTheRouteArrivalAndCallsTheHcp()
        {
            SignIn();
            phone.Do("tab Services");
            OpenHistory();
            phone.Do("tap Accepted");

            Assert.IsType<ActiveRequestPage>(phone.Page);
            // The accepted request's page shows a seven-minute arrival and one route line on its
            // map.
            Assert.Equal("Arriving in 7 Minutes", phone.Find<Label>("ArrivalTime").Text);
            Assert.Single(phone.Get(() => phone.Find<Xamarin.Forms.GoogleMaps.Map>("map").Polylines));
            Assert.Contains("[dialer] +251-911100002", Dial("tap call_green.png"));
        }

        [Fact]
        public void CompletedVisitTakesOneFeedback()
        {
            SignIn();
            phone.Do("tab Services");
            OpenHistory();
            // Opens the completed visit by its HCP's name.
            phone.Do("tap \"Meron Alemu\"");
            phone.Do("type Feedback Careful and on time.");
            phone.Do("tap Submit");
            Assert.Equal("Feedback saved successfully!. Thank you.", Alert);
            phone.Do("answer Ok");
            var feedback = state.Read(() => state.Feedbacks.Single(f => f.MedicalHistoryId == 1));
            // The stored feedback has rating 3, the typed text and the visit's HCP, though this
            // test sets no rating.
            Assert.Equal((3, "Careful and on time.", Hcp(1)), (feedback.Rating, feedback.Feedback, feedback.HcpUserId));

            OpenHistory();
            phone.Do("tap \"Meron Alemu\"");
            // A second submission for the same visit is refused, so each visit takes one feedback.
            phone.Do("tap Submit");
            Assert.Equal("Submitting feedback failed. Please try again.", Alert);
        }
    }
}
