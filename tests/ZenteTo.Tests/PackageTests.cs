/*
 * Drives the app on the shared phone fixture through wellness-package purchases and plan
 * subscriptions, then checks both the screens and the server's in-memory state. A test either taps
 * through the UI with phone.Do commands or sets up a purchase by calling the backend directly
 * through Post, which sends the token the app stored at sign-in. Results are read back from
 * Server.State inside Read and Change lambdas, so each read is a snapshot of the running server.
 * xUnit disposes the class after every test, and Dispose fails that test if the fixture recorded
 * UI errors.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;
using ZenteTo.Host;
using Xamarin.Essentials;
using ZenteTo.Services;
using ZenteTo.Views.Services;

namespace ZenteTo.Tests
{
    [Collection("Phone")]
    public class PackageTests : System.IDisposable
    {
        /// <summary>
        /// Fixed user ids: Demo is always the payer in Subscribe, and asserts compare stored UserId
        /// values against both ids.
        /// </summary>
        const string Demo = "00000000-0000-0000-0000-000000000001";
        const string Hana = "00000000-0000-0000-0000-000000000002";
        readonly PhoneFixture phone;
        /// <summary>
        /// The same State object the running server uses, so changes made here are seen by the app
        /// on its next call.
        /// </summary>
        readonly Server.State state = Server.ServerHost.StateOf(AppStart.Server);
        /// <summary>
        /// The app's own client; it is called only after SignIn, to read back what the backend
        /// stored.
        /// </summary>
        readonly ApiServices api = new ApiServices();

        public PackageTests(PhoneFixture phone) => this.phone = phone;

        public void Dispose() => phone.AssertNoUiErrors();

        void SignIn() => phone.SignIn();

        /// <summary>
        /// Message of the most recent alert; unlike the RequestTests version there is no null
        /// check, so it expects an alert to have been shown.
        /// </summary>
        string Alert => phone.LastAlert.Message;

        // A visible element whose text holds (or is) this text.
        bool Shows(string text, bool exact = false) => phone.Get(() => Screen.Walk(phone.Page)
            .Select(e => Screen.TextOf(e)?.Trim() ?? "").Any(t => exact ? t == text : t.Contains(text)));

        /// <summary>
        /// The factory runs inside phone.Run, so the page is both built and pushed on the UI side.
        /// </summary>
        void Open(Func<Page> page) => phone.Run(() => phone.Page.Navigation.PushAsync(page()));

        // Checks the box of the list item showing this text.
        void CheckItem(string list, string text) => phone.Run(() =>
            Screen.Walk(Screen.ItemsOf(phone.Find<ItemsView>(list)).First(i => Screen.Walk(i.View).Any(e => Screen.TextOf(e) == text)).View)
                .OfType<CheckBox>().First().IsChecked = true);

        // Calls the backend as the app does, with the stored token; the body, or null on a refusal.
        JToken Post(string method, string json)
        {
            // Endpoint is phone.Api + "/" + method; the body goes out as UTF-8 JSON.
            var request = new HttpRequestMessage(HttpMethod.Post, phone.Api + "/" + method) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            // Reads the token synchronously, so the call carries whatever session the last SignIn
            // left.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", SecureStorage.GetAsync("token").Result);
            using var response = new HttpClient().Send(request);
            // A refused call returns null, so a caller that indexes the result (Buy(...)["..."])
            // throws and the test fails at setup.
            return response.IsSuccessStatusCode ? JToken.Parse(response.Content.ReadAsStringAsync().Result) : null;
        }

        // A package purchase of (patient or family member id, type 0 patient / 1 family member) members.
        JToken Buy(int packageId, string currency, params (int Id, int Type)[] members) => Post("BuyPackage", JsonConvert.SerializeObject(new
        {
            UserMedicalPackages = members.Select(m => new { PatientId = m.Id, PackageUserType = m.Type, MedicalPackageId = packageId }),
            UserMedicalPackagePayment = new { Currency = currency, TotalFee = 1 },
            Members = members.Select(m => m.Id),
        }));

        /// <summary>
        /// planId doubles as the fee id, and months == 0 marks the plan annual; for example,
        /// Subscribe(2, "USD", 90, 2, 90, Demo) is a two-month USD plan totalling 90 for Demo
        /// alone.
        /// </summary>
        JToken Subscribe(int planId, string currency, decimal fee, int months, decimal total, params string[] users) => Post("CreateSubscription", JsonConvert.SerializeObject(new
        {
            SubscriptionPlanId = planId, SubscriptionPlanFeeId = planId, Currency = currency, Fee = fee, NumberOfMonths = months,
            IsAnnualSubscription = months == 0, TotalFee = total, SubscribingUsers = users, PayerUserId = Demo,
        }));

        /// <summary>
        /// Single throws on an unknown id; ToString gives the enum name, for example "Pending" or
        /// "Waiting_For_Approval".
        /// </summary>
        string PackagePaymentStatus(int id) => state.Read(() => state.UserMedicalPackagePayments.Single(p => p.UserMedicalPackagePaymentId == id).TransactionStatus.ToString());

        string SubscriptionPaymentStatus(int id) => state.Read(() => state.UserSubscriptionPayments.Single(p => p.UserSubscriptionPaymentId == id).TransactionStatus.ToString());

        /// <summary>
        /// Fills the four card fields and taps pay; whether the payment passes depends only on
        /// state.Cards.Accept at that moment.
        /// </summary>
        void PayByCard()
        {
            phone.Do("type CardNumber 4242424242424242");
            phone.Do("type ExpiryDate 12/29");
            phone.Do("type CVV 123");
            phone.Do("type FullName Abebe Kebede");
            phone.Do("tap btnPay");
        }

        [Fact]
        public void BuyingAPackageForYouAndAFamilyMemberLeadsToTheBankPage()
        {
            SignIn();
            phone.Do("tap \"Wellness Packages\"");
            Assert.True(Shows("ETB 4200"));
            phone.Do("tap \"Senior Wellness\"");
            Assert.True(Shows("◉ Lipid profile"));
            phone.Do("tap \"Buy Now\"");
            CheckItem("listFamilyMembers", "Sara Abebe");
            // Two members at the shown ETB 4200 each give the 8400 total.
            Assert.True(Shows("Total Price: ETB 8400"));

            phone.Do("tap Confirm");
            Assert.StartsWith("Purchase for selected Package is initiated successfully", Alert);
            phone.Do("answer Continue");
            phone.Do("select BanksList 0");
            // Choosing the first bank from the list must land on the bank page, with the full
            // total carried over.
            Assert.IsType<SelectBankPage>(phone.Page);
            Assert.True(Shows("Amount: ETB 8400"));

            // Back returns to the same selection, so Confirm resubmits the same members; the
            // server refuses because the first purchase already made them users of the package.
            phone.Do("back");
            phone.Do("tap Confirm");
            Assert.Equal("There is already active user for the package selected from selected users.", Alert);
        }

        [Fact]
        public void WithTheTelebirrSettingAnEtbPurchaseOpensTheTelebirrCheckoutAndStaysUnpaid()
        {
            SignIn();
            // The environment switch is on only while the purchase is tapped through; finally
            // clears it even if a tap fails, so later tests take the default payment path.
            Environment.SetEnvironmentVariable("ZENTETO_TELEBIRR", "on");
            try
            {
                phone.Do("tap \"Wellness Packages\"");
                phone.Do("tap \"Basic Health Check\"");
                phone.Do("tap \"Buy Now\"");
                phone.Do("check checkBoxSelf");
                CheckItem("listDependents", "Hana Tesfaye");
                phone.Do("tap Confirm");
                phone.Do("answer Continue");
            }
            finally
            {
                Environment.SetEnvironmentVariable("ZENTETO_TELEBIRR", null);
            }
            // Last() is taken to be the purchase just made, which holds because the "Phone"
            // collection runs tests one at a time.
            var payment = state.Read(() => state.UserMedicalPackagePayments.Last());
            // The cast assumes the web view was given a URL source; the value is read on the UI
            // side through phone.Get.
            string Checkout() => phone.Get(() => ((UrlWebViewSource)phone.Find<WebView>("webView").Source).Url);
            Assert.IsType<Views.Payment.TelebirrPaymentPage>(phone.Page);
            // The checkout address is the server root (phone.Api with ApiPath removed) plus
            // "/telebirr/checkout/" plus the payment id.
            Assert.Equal(phone.Api.Replace(Server.ServerHost.ApiPath, "") + "/telebirr/checkout/" + payment.UserMedicalPackagePaymentId, Checkout());
            phone.Do("tap xmark_green.png");
            Assert.IsType<SelectPackageMembersPage>(phone.Page);

            phone.Do("menu Plans");
            phone.Do("tap Packages");
            // The list shows every purchase of the user, so the button is picked by the payment id
            // on its binding context; SendClicked raises it as a tap would.
            phone.Run(() => ((IButtonController)Screen.Walk(phone.Page).OfType<Button>()
                .First(b => b.Text == "Make Payment" && ((dynamic)b.BindingContext).UserMedicalPackagePayment.UserMedicalPackagePaymentId == payment.UserMedicalPackagePaymentId)).SendClicked());
            // Reopening the unpaid purchase must load the stored checkout URL, and with nothing
            // paid the record stays Pending.
            Assert.Equal(payment.TelebirrPaymentUrl, Checkout());
            Assert.Equal("Pending", PackagePaymentStatus(payment.UserMedicalPackagePaymentId));
        }

        [Fact]
        public void AnUnpaidPackageIsPaidByBankTransferAndWaitsForApproval()
        {
            SignIn();
            // Sets up the purchase through the backend: package 1 in ETB for member id 1 as type 0
            // (patient).
            var id = (int)Buy(1, "ETB", (1, 0))["UserMedicalPackagePayment"]["UserMedicalPackagePaymentId"];
            // The details page opened from My packages shows the price in the purchase's currency.
            Assert.Equal("ETB", api.GetUserPackages().Result.Single(p => p.UserMedicalPackagePayment.UserMedicalPackagePaymentId == id).MedicalPackage.SelectedCurrency);
            phone.Do("menu Plans");
            phone.Do("tap Packages");
            // Exact match, since "Active" alone would also be found inside "In-Active".
            Assert.True(Shows("In-Active", true));
            phone.Run(() => ((IButtonController)Screen.Walk(phone.Page).OfType<Button>()
                .First(b => b.Text == "Make Payment" && ((dynamic)b.BindingContext).UserMedicalPackagePayment.UserMedicalPackagePaymentId == id)).SendClicked());
            Assert.IsType<SelectBankPage>(phone.Page);
            // The second list entry; the deposit asserted below records BankId 2.
            phone.Do("select BanksList 1");
            phone.Do("tap \"Confirm Payment\"");

            phone.Do("tap Confirm");
            // Confirm with neither a transaction id nor a deposit slip is refused before anything
            // is sent.
            Assert.Equal("Please insert Transaction Id or select screenshot of your deposit slip.", Alert);
            phone.Do("answer Ok");
            phone.Do("type TransactionId FT-5001");
            phone.Do("tap Confirm");
            Assert.StartsWith("Your request is submitted successfully.", Alert);

            // A submitted bank transfer leaves the payment waiting, with the deposit recorded
            // under the typed id.
            Assert.Equal("Waiting_For_Approval", PackagePaymentStatus(id));
            Assert.Contains(state.Read(() => state.BankDeposits.ToList()), d => d.Payment.TransactionId == "FT-5001" && d.Payment.BankId == 2);
        }

        [Fact]
        public void SubscribingMonthlyInBirrNeedsABillingOptionThenOpensTheBankPage()
        {
            SignIn();
            phone.Do("tap \"Eldery Care\"");
            phone.Do("tap \"Basic Home Care\"");
            phone.Do("tap Subscribe");
            phone.Do("tap Continue");
            phone.Do("tap Confirm");
            // With no billing option chosen, Confirm fails and the test goes back to pick one.
            Assert.Equal("Creating Subscription failed. Please try again.", Alert);
            phone.Do("answer Ok");
            phone.Do("back");

            phone.Do("tap ETBMonthlyFrame");
            phone.Do("tap Continue");
            // Picker index 2 is stored as three months (see the assert on NumberOfMonths below),
            // which the page prices at ETB 2400.
            phone.Do("pick NumberOfMonthSelector 2");
            Assert.True(Shows("Total Price: ETB 2400"));
            phone.Do("tap Confirm");
            Assert.StartsWith("Subscription Plan is created Successfully.", Alert);
            phone.Do("answer Continue");
            phone.Do("select BanksList 0");
            Assert.True(Shows("Amount: ETB 2400"));
            Assert.Contains(state.Read(() => state.UserSubscriptions.ToList()), s => s.UserId == Demo && s.SubscriptionPlanId == 1 && s.NumberOfMonths == 3);

            phone.Do("back");
            phone.Do("tap Confirm");
            // The same confirm again is refused because the user already holds the plan.
            Assert.Equal("You are already subscribed to the subscription plan selected.", Alert);

            // Without the "you" box only the checked beneficiary is subscribed.
            phone.Do("answer Ok");
            phone.Do("check checkBoxSelf");
            CheckItem("listDependents", "Hana Tesfaye");
            phone.Do("tap Confirm");
            Assert.StartsWith("Subscription Plan is created Successfully.", Alert);
            phone.Do("answer Continue");
            // The newest subscription payment is the one just created; the check below expects
            // only the dependant under it.
            var paymentId = state.Read(() => state.UserSubscriptionPayments.Last().UserSubscriptionPaymentId);
            Assert.Equal(new[] { Hana }, state.Read(() => state.UserSubscriptions.Where(s => s.UserSubscriptionPaymentId == paymentId).Select(s => s.UserId).ToList()));
        }

        [Fact]
        public void AnAcceptedCardActivatesThePlanWithItsMonthlyVisits()
        {
            SignIn();
            // Creates a two-month USD 90 subscription for Demo through the backend and keeps its
            // payment id.
            var id = (int)Subscribe(2, "USD", 90, 2, 90, Demo)["UserSubscriptionPaymentId"];
            // A subscription without a payment record also shows "Pay Now"; its tap (below) opens nothing.
            state.Change(() => { state.UserSubscriptions.Add(new() { UserSubscriptionId = 9000, UserId = Demo, SubscriptionPlanId = 1, UserSubscriptionPaymentId = 9000, EndDate = DateTime.Now.AddMonths(1) }); return 0; });
            phone.Do("menu Plans");
            // The first "Pay Now" found belongs to the USD 90 subscription, as the next assert
            // shows.
            phone.Do("tap \"Pay Now\"");
            Assert.True(Shows("Pay USD 90"));
            // Cards are declined unless Accept is set; finally resets it so later tests still see
            // declines.
            state.Cards.Accept = true;
            try
            {
                PayByCard();
            }
            finally
            {
                state.Cards.Accept = false;
            }
            Assert.Equal("Payment is successfull. Your subscription is successfully activated.", Alert);
            phone.Do("answer Ok");

            phone.Do("menu Plans");
            Assert.True(Shows("Active", true));
            Assert.True(Shows("Days Left"));
            // The plan's visit counter starts at none used out of four.
            Assert.True(Shows("# Wound Care: 0/4"));
            Assert.Equal("Approved", SubscriptionPaymentStatus(id));
            // Picks the "Pay Now" of the row with no payment record; the page must stay on the
            // subscriptions list afterwards.
            phone.Run(() => ((IButtonController)Screen.Walk(phone.Page).OfType<Button>()
                .First(b => b.Text == "Pay Now" && ((dynamic)b.BindingContext).userSubscriptionPayment == null)).SendClicked());
            // The extra row is removed before the assert, so it is gone even when the assert
            // fails.
            state.Change(() => state.UserSubscriptions.RemoveAll(s => s.UserSubscriptionId == 9000));
            Assert.IsType<UserSubscriptionsPage>(phone.Page);
        }

        [Fact]
        public void TheCardStandInDeclinesSoThePackageStaysUnpaid()
        {
            SignIn();
            // Package 1 in USD for member id 1 as type 1 (family member), read back through the
            // app's client to get the payment model.
            var id = (int)Buy(1, "USD", (1, 1))["UserMedicalPackagePayment"]["UserMedicalPackagePaymentId"];
            var bought = api.GetUserPackages().Result.Single(p => p.UserMedicalPackagePayment.UserMedicalPackagePaymentId == id);
            // The payment page is pushed directly, with a null first argument and the bought
            // payment.
            Open(() => new StripePaymentPage(null, bought.UserMedicalPackagePayment));
            Assert.True(Shows("Pay USD 30"));
            // Paying with every field empty fails.
            phone.Do("tap btnPay");
            Assert.Equal("Payment failed. Check your information and try again.", Alert);
            phone.Do("answer Ok");
            // The package's mask puts the slash in after two digits, so "12/" can be left with no year.
            phone.Run(() => { var expiry = (Entry)phone.Phone.Commands.Named("ExpiryDate"); expiry.Behaviors.Clear(); expiry.Text = "12/"; });
            phone.Do("tap btnPay");
            Assert.Equal("Payment failed. Check your information and try again.", Alert);
            phone.Do("answer Ok");

            // Even complete card details fail while Cards.Accept is false.
            PayByCard();
            Assert.Equal("Payment failed. Check your information and try again.", Alert);
            phone.Do("answer Ok");
            // A second tap while the payment is under way sends nothing more.
            var shown = phone.Get(() => phone.Phone.Dialogs.Shown.Count);
            phone.Run(() => { var pay = (IButtonController)phone.Phone.Commands.Named("btnPay"); pay.SendClicked(); pay.SendClicked(); });
            Assert.Equal(1, phone.Get(() => phone.Phone.Dialogs.Shown.Count) - shown);
            phone.Do("answer Ok");
            Assert.IsType<StripePaymentPage>(phone.Page);
            // After every failed attempt the payment stays Pending and each package row stays
            // In_Active.
            Assert.Equal("Pending", PackagePaymentStatus(id));
            Assert.All(state.Read(() => state.UserMedicalPackages.Where(u => u.UserMedicalPackagePaymentId == id).ToList()),
                u => Assert.Equal("In_Active", u.PackageStatus.ToString()));
        }
    }
}
