/*
 * Checks the health-record, prescription, imaging-result and appointment screens against the
 * server's seeded data, and that a newly registered account sees empty pages. Many asserts match
 * text from Screen, the phone's text dump of the current page, so they depend on its "Label: ..."
 * lines and indentation. Links the app hands to the browser are captured from console output by
 * Opened and then fetched over HTTP to prove the server serves them. Tests that change server
 * state put it back in finally blocks, so later tests still see the seed data.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Plugin.Calendar.Controls;
using Xunit;
using ZenteTo.Host;

namespace ZenteTo.Tests
{
    [Collection("Phone")]
    public class RecordTests : System.IDisposable
    {
        readonly PhoneFixture phone;
        readonly Server.State state = Server.ServerHost.StateOf(AppStart.Server);

        public RecordTests(PhoneFixture phone) => this.phone = phone;

        public void Dispose() => phone.AssertNoUiErrors();

        void SignIn(string userName = "demo", string password = "Demo123") => phone.SignIn(userName, password);

        /// <summary>
        /// Each read renders the whole current page afresh, so a value kept in a variable is a
        /// snapshot.
        /// </summary>
        string Screen => phone.Phone.Show();

        // What the phone's browser was asked to open while the command ran.
        string Opened(string command)
        {
            // Console output is redirected only while the command runs; finally restores the old
            // writer even if the command throws.
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                phone.Do(command);
            }
            finally
            {
                Console.SetOut(console);
            }
            // Takes the last line starting "[browser] " and drops that 10-character prefix; Last
            // throws, failing the test, if nothing was opened.
            return output.ToString().Split('\n').Select(l => l.Trim()).Last(l => l.StartsWith("[browser] ")).Substring(10);
        }

        static HttpResponseMessage Fetch(string url) => new HttpClient().GetAsync(url).GetAwaiter().GetResult();

        /// <summary>
        /// Sends no authorization header and returns the body whatever the status.
        /// </summary>
        string Post(string method, string json) =>
            new HttpClient().PostAsync(phone.Api + "/" + method, new StringContent(json, System.Text.Encoding.UTF8, "application/json"))
                .Result.Content.ReadAsStringAsync().Result;

        [Fact]
        public void HealthRecordsOfferYourselfAndYourFamilyMembers()
        {
            SignIn();
            phone.Do("menu \"Health Records\"");

            // The page opens on the signed-in user's own entry before a family member is tapped.
            Assert.Equal("Abebe Kebede", phone.Find<Label>("FullName").Text);
            phone.Do("tap \"Sara Abebe\"");
            Assert.Equal("Sara Abebe Medical Records", phone.Find<Label>("lblTitle").Text);
            Assert.Equal("Assigned HCP: Nurse Selam Girma", phone.Find<Label>("CheckedBy").Text);
        }

        [Fact]
        public void TilesCountTheRecordsOfTheChosenVisit()
        {
            SignIn();
            phone.Do("menu \"Health Records\"");
            phone.Do("tap \"Abebe Kebede\"");

            Assert.Equal("Assigned HCP: Dr. Yonas Bekele", phone.Find<Label>("CheckedBy").Text);
            // The expected text includes a newline and eight spaces, matching how Screen lays out
            // a tile's title and count.
            Assert.Contains("Vital Sign\"\n        Label: \"1 Entries", Screen);
            // Index 1 picks another visit; the clinician label and the tile counts must follow it.
            phone.Do("select MedicalHistoryView 1");
            Assert.Equal("Assigned HCP: Dr. Meron Alemu", phone.Find<Label>("CheckedBy").Text);
            Assert.Contains("Vital Sign\"\n        Label: \"2 Entries", Screen);
            Assert.Contains("Laboratory\"\n        Label: \"2 Entries", Screen);

            // A visit with no clinician named shows none, not the one of the visit seen before.
            state.Change(() => state.VisitById(2).HCPName = null);
            try
            {
                phone.Do("select MedicalHistoryView 0");
                // An empty label, not the name left from the visit shown before.
                Assert.Equal("", phone.Find<Label>("CheckedBy").Text);
            }
            finally
            {
                state.Change(() => state.VisitById(2).HCPName = "Dr. Yonas Bekele");
            }
        }

        [Fact]
        public void RecordDetailShowsTheBmiAndOpensTheImagingAttachment()
        {
            SignIn();
            phone.Do("menu \"Health Records\"");
            phone.Do("tap \"Abebe Kebede\"");
            phone.Do("select MedicalHistoryView 1");
            phone.Do("tap \"Vital Sign\"");
            // The detail page shows the BMI with two decimals.
            Assert.Contains("Label: \"BMI: 26.78\"", Screen);
            phone.Do("back");
            phone.Do("tap \"Imaging\"");

            var link = Opened("tap \"Download\"");
            Assert.EndsWith("/Images/Imaging/chest-xray-1.svg", link);
            // The link must resolve to a file the server actually serves.
            Assert.Equal(HttpStatusCode.OK, Fetch(link).StatusCode);
            // The download icon opens the same file.
            Assert.Equal(link, Opened("tap \"download.png\""));
        }

        [Fact]
        public void DownloadModeOpensTheVisitsPrescriptionsAsAPdf()
        {
            SignIn();
            phone.Do("menu \"Prescriptions\"");
            Assert.Contains("Label: \"Salbutamol Inhaler\"", Screen);
            // Switches the list into download mode, which offers "Download PDF".
            phone.Do("tap lblDownloadMode");

            var link = Opened("tap \"Download PDF\"");
            // The PDF link is built from the API address and the visit's medicalHistoryId, here 3.
            Assert.Equal(phone.Api + "/PrescriptionGeneratePdf/Print?medicalHistoryId=3", link);
            var pdf = Fetch(link);
            Assert.Equal("application/pdf", pdf.Content.Headers.ContentType.MediaType);
            // The body must start with the PDF header, not just carry the content type.
            Assert.StartsWith("%PDF-", pdf.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void ImagingResultsMergeTheClinicAndThePartnerPortal()
        {
            SignIn();
            // A result whose logo is empty is listed too, without a logo.
            var ultrasound = state.Read(() => state.ImagingOrders.Single(r => r.MedicalHistoryId == 2));
            // Change returns the old logo so finally can restore it; the logo is empty only while
            // the menu loads.
            var logo = state.Change(() => { var old = ultrasound.Logo; ultrasound.Logo = ""; return old; });
            try
            {
                phone.Do("menu \"Imaging Results\"");
            }
            finally
            {
                state.Change(() => ultrasound.Logo = logo);
            }
            Assert.Contains("Label: \"Abdominal Ultrasound\"", Screen);
            Assert.Contains("Label: \"Chest X-Ray\"", Screen);
            // The partner's files come from the partner portal's address, not the clinic's API.
            var portal = phone.Api.Substring(0, phone.Api.Length - Server.ServerHost.ApiPath.Length);
            Assert.Contains("Label: \"PDC\"\n  Image: " + portal + "/Pdc/ct.svg\n  Label: \"CT Head\"", Screen);

            var link = Opened("tap \"Download\"");
            Assert.Equal(HttpStatusCode.OK, Fetch(link).StatusCode);
            // The trailing 1 selects the second "Download" button, which must point at the portal,
            // not the API.
            Assert.Equal(portal + "/Pdc/ct-head-1.svg", Opened("tap \"Download\" 1"));
        }

        [Fact]
        public void AppointmentsMarkTheirDaysAndListNewestFirst()
        {
            SignIn();
            phone.Do("menu \"Appointments\"");

            // Event keys are sorted, so the comparison does not depend on the calendar's order.
            var days = phone.Get(() => phone.Find<Calendar>("calanderView").Events.Keys.Cast<DateTime>().OrderBy(d => d).ToList());
            Assert.Equal(new[] { new DateTime(2026, 12, 18), new DateTime(2026, 12, 22), new DateTime(2027, 1, 12) }, days);
            var screen = Screen;
            // Earlier in the dump means listed first, so these two checks fix a newest-first
            // order.
            Assert.True(screen.IndexOf("Ultrasound review") < screen.IndexOf("Asthma check-up"));
            Assert.True(screen.IndexOf("Asthma check-up") < screen.IndexOf("Blood pressure follow-up"));

            // The header's arrows move the calendar to the month of the January appointment.
            DateTime Month() => phone.Get(() => phone.Find<Calendar>("calanderView").MonthYear);
            // Steps forward, then back, until MonthYear is exactly the first of the target month;
            // it works from whatever month the calendar starts on.
            while (Month() < new DateTime(2027, 1, 1))
                phone.Do("tap \">\"");
            while (Month() > new DateTime(2027, 1, 1))
                phone.Do("tap \"<\"");
            Assert.Contains("Label: \"January 2027\"", Screen);
            // The day button is followed by a dot label, the calendar's mark for a day with an
            // appointment.
            Assert.Matches("Button: \"12\"\\s*Label: \"•\"", Screen);

            // Once the appointments are gone, both appointment pages show none when they appear again.
            phone.Do("menu Home");
            // Opens the Home page's appointments first, so both appointment pages already exist
            // and must reload when shown again.
            phone.Do("tap \"Appointments\"");
            // Copies the list before clearing it; finally puts every appointment back.
            var appointments = state.Read(() => state.Appointments.ToList());
            state.Change(() => { state.Appointments.Clear(); return 0; });
            try
            {
                phone.Do("menu Appointments");
                Assert.Empty(phone.Get(() => phone.Find<Calendar>("calanderView").Events.Keys.Cast<DateTime>().ToList()));
                Assert.DoesNotContain("Ultrasound review", Screen);
                phone.Do("menu Home");
                Assert.Empty(phone.Get(() => phone.Find<Calendar>("calanderView").Events.Keys.Cast<DateTime>().ToList()));
                Assert.DoesNotContain("Ultrasound review", Screen);
            }
            finally
            {
                state.Change(() => { state.Appointments.AddRange(appointments); return 0; });
            }
        }

        [Fact]
        public void ANewAccountHasNoRecords()
        {
            phone.StartApp();
            // The last eight digits of the tick count, zero-padded, make the user name and phone
            // number new on each run; for example a remainder of 4567 gives "00004567".
            var tag = (DateTime.Now.Ticks % 100000000).ToString("D8");
            var phoneNumber = "+251-9" + tag;
            // The JSON is left unclosed, so each call appends either "}" or the verification-code
            // field and the brace.
            var model = "{\"UserName\":\"records" + tag + "\",\"FirstName\":\"Lensa\",\"LastName\":\"Tadesse\",\"Country\":\"Ethiopia\",\"Gender\":\"Female\","
                + "\"DateOfBirth\":\"1990-01-01T00:00:00\",\"Password\":\"Lensa123\",\"PhoneNumber\":\"" + phoneNumber + "\"";
            // Registration runs in order: check the details, request a phone code, read that code
            // from server state, then register with it.
            Assert.Equal("\"ok\"", Post("RegistrationCheck", model + "}"));
            Assert.Equal("true", Post("PhoneVerificationRequest", "{\"phoneNumber\":\"" + phoneNumber + "\"}"));
            var code = state.Read(() => state.Codes.Last(c => c.Phone == phoneNumber).Code);
            Assert.Equal("\"ok\"", Post("RegisterAsync", model + ",\"verificationCode\":\"" + code + "\"}"));

            SignIn("records" + tag, "Lensa123");
            phone.Do("menu \"Health Records\"");
            phone.Do("tap \"Lensa Tadesse\"");
            // A new account shows the no-records label on each of the three pages.
            Assert.True(phone.Get(() => phone.Find<Label>("NoRecords").IsVisible));
            phone.Do("menu \"Prescriptions\"");
            Assert.True(phone.Get(() => phone.Find<Label>("lblNoData").IsVisible));
            phone.Do("menu \"Imaging Results\"");
            Assert.True(phone.Get(() => phone.Find<Label>("lblNoData").IsVisible));
        }
    }
}
