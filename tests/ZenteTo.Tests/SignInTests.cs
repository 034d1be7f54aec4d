/*
 * Signs in with the demo username through the shared phone fixture and checks both outcomes. A
 * correct password puts HomeMenu in the screen chain and stores the user id, patient id and token.
 * A wrong one shows the credentials alert and stores no user id.
 */
using Xunit;
using ZenteTo.Host;
using ZenteTo.Views.Home;

namespace ZenteTo.Tests
{
    [Collection("Phone")]
    public class SignInTests : System.IDisposable
    {
        readonly PhoneFixture phone;

        public SignInTests(PhoneFixture phone) => this.phone = phone;

        /// <summary>
        /// Runs after every test, so a test also fails when the UI recorded errors.
        /// </summary>
        public void Dispose() => phone.AssertNoUiErrors();

        void SignIn(string password) => phone.SignIn("demo", password);

        [Fact]
        public void DemoAccountReachesHomeTabsAndStoresTheSession()
        {
            SignIn("Demo123");

            Assert.Contains(phone.Get(Screen.Chain), p => p is HomeMenu);
            Assert.Equal("00000000-0000-0000-0000-000000000001", phone.Stored("UserId"));
            Assert.Equal("1", phone.Stored("PatientId"));
            Assert.False(string.IsNullOrEmpty(phone.Stored("token")));
        }

        [Fact]
        public void WrongPasswordShowsTheCredentialsAlert()
        {
            SignIn("wrong");

            Assert.Equal("Username or password Incorrect. Check your credentials and try again", phone.LastAlert.Message);
            Assert.Null(phone.Stored("UserId"));
        }
    }
}
