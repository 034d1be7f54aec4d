/*
 * Exercises the family-member, dependant and sponsor screens, always signed in as the fixture's
 * default user. Results are checked in the screen's text dump, in alerts, and through the app's
 * own ApiServices. Links between sponsors and dependants are made or removed outside the UI
 * through Call, with tokens issued straight from the server's state. That lets a test act as a
 * user who cannot sign in. Tests that link patient 3 remove that link before or after, so each one
 * starts from the seeded family.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Xamarin.Forms;
using Xunit;
using ZenteTo.Host;
using ZenteTo.Services;
using ZenteTo.Views.SponserDependant;

namespace ZenteTo.Tests
{
    // The seed gives demo (patient 1) the family member Sara Abebe (id 1) and the dependant Hana
    // Tesfaye (patient 2); Meron Alemu (patient 3, card 100003) is linked by the tests themselves.
    [Collection("Phone")]
    public class FamilyTests : System.IDisposable
    {
        /// <summary>
        /// Shared with the other tests in the "Phone" collection; these tests also run one at a
        /// time.
        /// </summary>
        readonly PhoneFixture phone;
        /// <summary>
        /// The app's own API client, used to read back what the UI saved.
        /// </summary>
        readonly ApiServices api = new ApiServices();

        public FamilyTests(PhoneFixture phone) => this.phone = phone;

        public void Dispose() => phone.AssertNoUiErrors();

        void SignIn() => phone.SignIn();

        /// <summary>
        /// The phone's screen as text, with labels written as Label: "…". Tests search it for names
        /// and relations.
        /// </summary>
        string Screen => phone.Phone.Show();

        /// <summary>
        /// Blocks until the task finishes and rethrows its exception unwrapped.
        /// </summary>
        T Wait<T>(System.Threading.Tasks.Task<T> call) => call.GetAwaiter().GetResult();

        /// <summary>
        /// Link(1, 3) gives {"SponserId":1,"DependantId":3}.
        /// </summary>
        static string Link(int sponser, int dependant) => "{\"SponserId\":" + sponser + ",\"DependantId\":" + dependant + "}";

        // A token of the seeded user whose id ends in this number.
        string Token(int user) => global::Server.Auth.IssueToken(global::Server.ServerHost.StateOf(AppStart.Server), "00000000-0000-0000-0000-00000000000" + user);

        // A route called as the app does: GET with a query, POST with a JSON body; the body, or the
        // status code when it is not 200.
        string Call(string route, string token, string json = null)
        {
            // Without a body the request is a GET, and with one it is a POST carrying JSON.
            var request = new HttpRequestMessage(json == null ? HttpMethod.Get : HttpMethod.Post, phone.Api + "/" + route);
            if (json != null)
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            // A null token sends the request with no Authorization header.
            if (token != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var response = new HttpClient().SendAsync(request).GetAwaiter().GetResult();
            // Any status other than 200 comes back as its number, for example "401", instead of
            // the body.
            return response.StatusCode == HttpStatusCode.OK ? response.Content.ReadAsStringAsync().GetAwaiter().GetResult() : ((int)response.StatusCode).ToString();
        }

        // Clicks the delete button of the row showing this person.
        void TapDeleteOf(string fullName) => phone.Run(() =>
            Host.Screen.Walk(phone.Page).OfType<ImageButton>()
                .First(b => b.CommandParameter != null && ((dynamic)b.CommandParameter).FullName == fullName)
                .SendClicked());

        [Fact]
        public void DashboardTileListsTheFamilyMembers()
        {
            // The dashboard tile lists the seeded family member with the relation shown under the
            // name.
            SignIn();
            phone.Do("tap \"Family members\"");

            Assert.Contains("Label: \"Sara Abebe\"", Screen);
            Assert.Contains("Your Relation: Daughter", Screen);
        }

        [Fact]
        public void AddFamilyMemberAsksForRequiredFieldsThenRegistersInThreeSteps()
        {
            SignIn();
            phone.Do("menu \"Family Members\"");
            phone.Do("tap \"+ Add Family Member\"");
            phone.Do("type FirstName Dawit");
            phone.Do("tap Next");
            // Only the first name is filled, so Next stays on the first step and shows the error
            // label.
            Assert.True(phone.Find<Label>("ErrorLabel").IsVisible);

            phone.Do("type LastName Abebe");
            phone.Do("type PhoneNumberEntry 911222333");
            phone.Do("pick GenderPicker 0");
            phone.Do("tap lblDateOfBirth");
            // The 31st of February in a leap year comes back as its last day.
            phone.Do("tap \"31\"");
            phone.Do("tap \"Feb\"");
            phone.Do("tap \"2016\"");
            phone.Do("tap Ok");
            // The relation is typed in the footer entry instead of being picked from the list.
            phone.Do("type EntryRelation Nephew");
            phone.Do("tap Next");
            phone.Do("type Region Oromia");
            phone.Do("tap Next");
            phone.Do("type Allergies Dust");
            phone.Do("tap Finish");
            Assert.Equal("Family Member Registered Successfully.", phone.LastAlert.Message);
            phone.Do("answer Ok");

            // The new member appears with the number in its +251- form and the typed relation.
            Assert.Contains("Label: \"Dawit Abebe\"", Screen);
            Assert.Contains("Label: \"+251-911222333\"", Screen);
            Assert.Contains("Your Relation: Nephew", Screen);
            var added = Wait(api.GetFamilyMembers()).Last();
            // The last member read back has gender choice 0 as "Male" and the leap-day birth date.
            // Region and allergies come from the later steps.
            Assert.Equal(("Male", "2016-02-29", "Oromia", "Dust"), (added.Gender, added.DateOfBirth.ToString("yyyy-MM-dd"), added.Region, added.Allergies));
        }

        [Fact]
        public void EditFamilyMemberOpensFilledMovesThroughItsStepsAndSaves()
        {
            SignIn();
            phone.Do("menu \"Family Members\"");
            phone.Do("tap \"edit.png\"");
            // Waits for the edit page to be filled from the saved member before reading its
            // fields.
            phone.Do("wait 0.5");
            Assert.Equal("Sara", phone.Find<Entry>("FirstName").Text);
            Assert.Equal("Jun 15 2012", phone.Find<Label>("lblDateOfBirth").Text);

            // Clearing the last name makes Next show the error instead of moving on.
            phone.Do("type LastName");
            phone.Do("tap Next");
            Assert.True(phone.Find<Label>("ErrorLabel").IsVisible);
            phone.Do("type LastName Abebe");
            // A relation typed in the entry in the list's footer overrides one picked from the list.
            phone.Do("select RelationsView 0");
            phone.Do("type EntryRelation Daughter");
            phone.Do("tap Next");
            phone.Do("wait 0.5");
            // The second step opens filled with the saved zone.
            Assert.Equal("Bole", phone.Find<Entry>("Zone").Text);
            phone.Do("type Zone Yeka");
            phone.Do("tap Next");
            phone.Do("wait 0.5");
            phone.Do("type Allergies Pollen");
            // Going back to the first step and forward again keeps what was typed on the others.
            phone.Do("tap Back");
            phone.Do("tap Back");
            phone.Do("tap Next");
            phone.Do("wait 0.5");
            Assert.Equal("Yeka", phone.Find<Entry>("Zone").Text);
            phone.Do("tap Next");
            phone.Do("wait 0.5");
            Assert.Equal("Pollen", phone.Find<Editor>("Allergies").Text);
            // Save is on the last step. The list then shows the member again and the API returns
            // the new zone, relation and allergies.
            phone.Do("tap Save");
            Assert.Equal("Family Member Information Updated Successfully.", phone.LastAlert.Message);
            phone.Do("answer Ok");

            Assert.Contains("Label: \"Sara Abebe\"", Screen);
            var saved = Wait(api.GetFamilyMembers()).Single(m => m.FamilyMemberId == 1);
            Assert.Equal(("Yeka", "Daughter", "Pollen"), (saved.Zone, saved.Relation, saved.Allergies));
        }

        [Fact]
        public void DashboardTileListsTheDependants()
        {
            SignIn();
            // The Beneficiary tile opens the dependants list, which holds the seeded dependant.
            phone.Do("tap \"Beneficiary\"");

            Assert.Contains("Label: \"Hana Tesfaye\"", Screen);
        }

        [Fact]
        public void AddDependantRefusesUnknownAndSelfThenAddsByCardNumber()
        {
            SignIn();
            // Removes any link to patient 3 left by another test, so adding by card 100003 can
            // succeed.
            Call("DeleteSponserDependant", Token(1), Link(1, 3));
            phone.Do("menu \"Dependents\"");
            phone.Do("tap \"+\"");
            // An unknown search text gives the user-information failure.
            phone.Do("type searchText nobody");
            phone.Do("tap Continue");
            Assert.Equal("Unable to get user information. Please try again.", phone.LastAlert.Message);
            phone.Do("answer OK");
            // The signed-in user's own number is refused as a dependant.
            phone.Do("type searchText 911000000");
            phone.Do("tap Continue");
            Assert.Equal("You cannot add yourself as dependant of yours.", phone.LastAlert.Message);
            phone.Do("answer Ok");
            // Searching card 100002 is found, but confirming it fails. Cancel goes back to search
            // again.
            phone.Do("type searchText 100002");
            phone.Do("tap Continue");
            phone.Do("tap Confirm");
            Assert.Equal("Adding dependent to your account failed. Please try again.", phone.LastAlert.Message);
            phone.Do("answer OK");
            phone.Do("tap Cancel");

            phone.Do("type searchText 100003");
            phone.Do("tap Continue");
            // Searching by card fills the confirmation with the patient's full name.
            Assert.Equal("Meron Alemu", phone.Find<Entry>("FullName").Text);
            phone.Do("tap Confirm");
            Assert.Equal("New Dependent is added to your account.", phone.LastAlert.Message);
            phone.Do("answer OK");

            Assert.IsType<DependentsPage>(phone.Page);
            Assert.Contains("Label: \"Meron Alemu\"", Screen);
            // Removes the link again so other tests start from the seed.
            Call("DeleteSponserDependant", Token(1), Link(1, 3));
        }

        [Fact]
        public void RemoveDependantAsksFirstOnBothPages()
        {
            SignIn();
            // Links patient 3 as a dependant through the API before opening the list.
            Call("AddDependant", Token(1), Link(1, 3));
            phone.Do("tap \"Beneficiary\"");
            TapDeleteOf("Meron Alemu");
            Assert.Equal("Are You sure you want to delete Dependant Meron Alemu?", phone.LastAlert.Message);
            // Answering No keeps the dependant listed.
            phone.Do("answer No");
            Assert.Contains("Label: \"Meron Alemu\"", Screen);
            TapDeleteOf("Meron Alemu");
            phone.Do("answer Yes");
            Assert.Equal("Dependant Meron Alemu Removed Successfully.", phone.LastAlert.Message);
            phone.Do("answer Ok");
            Assert.DoesNotContain("Meron Alemu", Screen);

            // The add route replies "true" on success; the link is made again to test removal from
            // the Dependents page.
            Assert.Equal("true", Call("AddDependant", Token(1), Link(1, 3)));
            phone.Do("menu \"Dependents\"");
            TapDeleteOf("Meron Alemu");
            // The check after "answer No" still reads the confirmation, which stays the last alert
            // shown.
            phone.Do("answer No");
            Assert.Equal("Are You sure you want to delete Dependant Meron Alemu?", phone.LastAlert.Message);
            TapDeleteOf("Meron Alemu");
            phone.Do("answer Yes");
            Assert.Equal("Dependant Meron Alemu Removed Successfully.", phone.LastAlert.Message);
            phone.Do("answer Ok");
            Assert.DoesNotContain("Meron Alemu", Screen);
            // Removing one dependant leaves the seeded one in the list.
            Assert.Contains("Label: \"Hana Tesfaye\"", Screen);
        }

        [Fact]
        public void SponsorsPageListsAndRemovesMySponsor()
        {
            SignIn();
            // Removes any link where user 1 sponsors patient 3 first, so only the reverse link
            // made next exists between them.
            Call("DeleteSponserDependant", Token(1), Link(1, 3));
            // Meron cannot sign in (her phone is unconfirmed): her call is made with a token of hers.
            Assert.Equal("true", Call("AddDependant", Token(3), Link(3, 1)));
            phone.Do("menu Sponsors");
            // The sponsors list shows the sponsor's card number.
            Assert.Contains("Label: \"100003\"", Screen);

            TapDeleteOf("Meron Alemu");
            phone.Do("answer Yes");
            Assert.Equal("Sponsor Meron Alemu Removed from your account Successfully.", phone.LastAlert.Message);
            phone.Do("answer Ok");
            // After removing the only sponsor, the empty-list label is shown.
            Assert.True(phone.Find<Label>("lblNoData").IsVisible);
        }
    }
}
