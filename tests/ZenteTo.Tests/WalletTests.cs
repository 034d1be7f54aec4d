/*
 * Drives the demo account through the Notifications and Wallet tabs with text commands on the
 * shared phone fixture, and checks each screen against the in-process server's state. Server reads
 * go through state.Read. Notifications are created through dynamic calls because their enum type
 * lives in the server's assembly. The wallet tests compare the balance label with the server
 * balance around deposits, withdrawals and transfers. Two of them tap a button twice, and the
 * exact balance checks then show that only one withdrawal or transfer took effect.
 */
using System.Linq;
using Xamarin.Forms;
using Xunit;
using ZenteTo.Host;

namespace ZenteTo.Tests
{
    [Collection("Phone")]
    public class WalletTests : System.IDisposable
    {
        /// <summary>
        /// These are the user id that the demo sign-in stores and the id of the transfer recipient.
        /// Notifications, histories and balances are looked up by these ids.
        /// </summary>
        const string Demo = "00000000-0000-0000-0000-000000000001";
        const string Nurse = "00000000-0000-0000-0000-000000000002";
        readonly PhoneFixture phone;
        /// <summary>
        /// This is the state of the server the app talks to, so each test can compare what the UI
        /// shows with what the server holds.
        /// </summary>
        readonly Server.State state = Server.ServerHost.StateOf(AppStart.Server);

        public WalletTests(PhoneFixture phone) => this.phone = phone;

        public void Dispose() => phone.AssertNoUiErrors();

        void SignIn() => phone.SignIn();

        string Text(string name) => phone.Get(() => phone.Find<Label>(name).Text);

        decimal Balance(string userId) => state.Read(() => state.BalanceOf(userId));

        /// <summary>
        /// Strips the currency suffix and parses the rest, so "1000.0 ETB" gives 1000.0. A label in
        /// any other format makes decimal.Parse throw.
        /// </summary>
        decimal Shown => decimal.Parse(Text("lblBalance").Replace(" ETB", ""));

        // Two quick taps on the button with this text, the second before the first one's calls return.
        void TapTwice(string text) => phone.Run(() =>
        {
            // Takes the first button under the current page whose text matches exactly, and First
            // throws if none does. SendClicked fires Clicked as a tap would, and both calls run
            // inside one phone.Run.
            var button = (IButtonController)Screen.Walk(phone.Page).OfType<Button>().First(b => b.Text == text);
            button.SendClicked();
            button.SendClicked();
        });

        // The Server compiles the app's models into itself, so its enums are named through its own assembly.
        dynamic Notify(string userId, string type, string message) => ((dynamic)state).Notify(userId,
            (dynamic)System.Enum.Parse(typeof(Server.State).Assembly.GetType("ZenteTo.Models.NotificationType"), type), message);

        /// <summary>
        /// Returns null once the notification no longer exists, which the delete test relies on.
        /// Otherwise it returns the status name, such as Seen or Checked.
        /// </summary>
        string Status(int id) => state.Read(() =>
            state.Notifications.FirstOrDefault(n => n.Notification.NotificationId == id)?.Notification.NotificationStatus.ToString());

        [Fact]
        public void NotificationsShowUnseenMarkAllSeenAndAServiceOneOpensServices()
        {
            var service = Notify(Demo, "Service_Notification", "An HCP is assigned to request " + System.Guid.NewGuid());
            SignIn();
            phone.Do("tab Notifications");

            // This is a local function, so the row is looked up again after the tab is reopened.
            Label Row() => phone.Get(() => (Label)phone.Phone.Commands.FindByNameOrText(service.Message));
            // Opening the tab shows the new row in this colour and marks it Seen on the server.
            // Tapping the row switches the parent TabbedPage to Services and marks it Checked, and
            // after that the row is white.
            Assert.Equal(Color.FromHex("#eab45b"), phone.Get(() => Row().TextColor));
            Assert.Equal("Seen", Status(service.NotificationId));
            var tabs = phone.Get(() => (TabbedPage)phone.Page.Parent);
            phone.Do("tap \"" + service.Message + "\"");
            Assert.Equal("Services", phone.Get(() => tabs.CurrentPage.Title));
            Assert.Equal("Checked", Status(service.NotificationId));
            phone.Do("tab Notifications");
            Assert.Equal(Color.White, phone.Get(() => Row().TextColor));
        }

        [Fact]
        public void OptionsMarkOneReadAndDeleteItAfterConfirming()
        {
            var note = Notify(Demo, "Wallet_Notification", "Wallet note " + System.Guid.NewGuid());
            SignIn();
            phone.Do("tab Notifications");
            phone.Do("tap menu_icon.png");
            phone.Do("tap \"Mark-as Read Notification\"");
            Assert.Equal("Checked", Status(note.NotificationId));

            phone.Do("tap menu_icon.png");
            phone.Do("tap \"Delete Notification\"");
            Assert.Equal("Are You sure you want to delete Notification?", phone.LastAlert.Message);
            // The first delete is declined to prove the notification survives. The second is
            // confirmed, and the row must be gone both from the server and from the shown screen.
            phone.Do("answer No");
            Assert.NotNull(Status(note.NotificationId));
            phone.Do("tap menu_icon.png");
            phone.Do("tap \"Delete Notification\"");
            phone.Do("answer Yes");
            Assert.Equal("Selected Notification is deleted successfully", phone.LastAlert.Message);
            phone.Do("answer Ok");
            Assert.Null(Status(note.NotificationId));
            Assert.DoesNotContain(note.Message, phone.Phone.Show());
        }

        [Fact]
        public void WalletTabShowsTheBalanceAndTheHistory()
        {
            SignIn();
            phone.Do("tab Wallet");

            // The list must have one row for each history entry in which the demo user is sender
            // or receiver.
            Assert.Equal(Balance(Demo), Shown);
            var rows = state.Read(() => state.WalletHistories.Count(h => h.SenderId == Demo || h.ReceiverId == Demo));
            Assert.Equal(rows, phone.Get(() => ((System.Collections.IList)phone.Find<ListView>("listTransactions").ItemsSource).Count));
            Assert.Contains("Label: \"1000.0 ETB\"\n      Label: \"Approved\"", phone.Phone.Show());
        }

        [Fact]
        public void DepositWaitsForItsPaymentAndThenCounts()
        {
            SignIn();
            phone.Do("tab Wallet");
            var before = Shown;
            phone.Do("tap \"Deposit\"");
            phone.Do("type Amount 20");
            phone.Do("tap \"Continue\"");
            // 20 is below the deposit minimum, so only the error shows. 200 creates a deposit, and
            // its id is the last Deposit history received by the demo user.
            Assert.Equal("Mininum Amount to Deposit is 50 ETB", Text("AmountError"));
            phone.Do("type Amount 200");
            phone.Do("tap \"Continue\"");

            var id = state.Read(() => state.WalletHistories.Last(h => h.ReceiverId == Demo && h.Type.ToString() == "Deposit").WalletHistoryId);
            Assert.EndsWith("Your Transaction Number is " + id + ".", Text("lblSuccess"));
            phone.Do("tap \"Go Back\"");
            // The balance stays unchanged while the deposit is Pending. It rises by 200 only after
            // the server's PayDeposit, which also notifies the demo user with the transaction id.
            Assert.Equal(before, Shown);
            Assert.Contains("Label: \"Money Deposited\"\n      Label: \"", phone.Phone.Show());
            Assert.Contains("Label: \"200.0 ETB\"\n      Label: \"Pending\"", phone.Phone.Show());

            Assert.True(state.PayDeposit(id));
            Assert.Equal(before + 200, Balance(Demo));
            Assert.Contains(state.Read(() => state.Notifications.ToList()), n => n.UserId == Demo && n.Notification.Message.Contains("(transaction " + id + ") is paid"));
        }

        [Fact]
        public void WithdrawTakesTheAmountFromTheBalance()
        {
            SignIn();
            phone.Do("tab Wallet");
            var before = Shown;
            phone.Do("tap \"Withdraw\"");
            phone.Do("type Amount abc");
            phone.Do("tap \"Continue\"");
            // Non-numeric input only shows an error. The valid amount is sent with a double tap,
            // and the balance must drop by exactly 100, so a second withdrawal would fail the
            // check.
            Assert.Equal("Invalid Value.", Text("AmountError"));
            phone.Do("type Amount 100");
            TapTwice("Continue");
            Assert.StartsWith("Your Withdraw for amount 100", Text("lblSuccess"));
            phone.Do("tap \"Go Back\"");

            Assert.Equal(before - 100, Shown);
            Assert.Contains("Label: \"Money Withdrawed\"", phone.Phone.Show());
        }

        [Fact]
        public void SendMovesMoneyToTheUserFoundByCardNumber()
        {
            SignIn();
            phone.Do("tab Wallet");
            var before = Shown;
            var received = Balance(Nurse);
            phone.Do("tap \"Send\"");
            phone.Do("type searchText nobody");
            phone.Do("tap \"Continue\"");
            // An unknown search shows the not-found error, and a matching one fills FullName with
            // the recipient.
            Assert.Equal("User not found. check the information and try again.", Text("lblError"));
            phone.Do("type searchText 100002");
            phone.Do("tap \"Continue\"");
            Assert.Equal("Hana Tesfaye", Text("FullName"));
            phone.Do("type Amount 60");
            phone.Do("tap \"Continue\"");
            TapTwice("Confirm");

            // Confirm was tapped twice, yet the last history must be one 60 transfer and each
            // balance must move by exactly 60.
            var transfer = state.Read(() => state.WalletHistories.Last());
            Assert.Equal((Demo, Nurse, 60m), (transfer.SenderId, transfer.ReceiverId, transfer.Amount));
            Assert.Contains("Transferred 60.0 ETB to Hana Tesfaye. Your Transaction Number is " + transfer.WalletHistoryId + ".", Text("lblSuccess"));
            phone.Do("tap \"Go Back\"");
            Assert.Equal(before - 60, Shown);
            Assert.Contains("Label: \"Transferred Money\"", phone.Phone.Show());
            Assert.Equal(received + 60, Balance(Nurse));
            // The recipient's notification must end with the transaction number.
            Assert.Contains(state.Read(() => state.Notifications.ToList()), n => n.UserId == Nurse && n.Notification.Message.EndsWith("Transaction number " + transfer.WalletHistoryId + "."));
        }
    }
}
