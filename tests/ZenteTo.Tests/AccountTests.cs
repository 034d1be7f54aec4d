/*
 * Drives the app end to end on a simulated phone against the backend at phone.Api, covering the
 * splash screen, session restore, registration, phone verification, password change and reset,
 * profile saving, phone-number change, the profile picture, the settings rows and logout. Each
 * test makes its own account through the same routes the app calls. It then reads or alters the
 * server's state through state.Read and state.Change to fetch sent codes, expire them or set
 * account flags. UI steps are phone.Do command strings, and alerts are checked and closed with
 * Alert. Anything process-wide that a test changes is restored in a finally block.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using ZenteTo.Host;
using ZenteTo.Views.Account;
using ZenteTo.Views.Home;

namespace ZenteTo.Tests
{
    /// <summary>
    /// Tests in one xUnit collection share the PhoneFixture and never run in parallel with each
    /// other. These tests depend on that, because they change environment variables, the current
    /// culture, Console.Out and the app's backend address.
    /// </summary>
    [Collection("Phone")]
    public class AccountTests : System.IDisposable
    {
        /// <summary>
        /// Only used as the user id passed to Server.Auth.IssueToken in
        /// RestartWithAForeignOrUnrenewableTokenReturnsToWelcome.
        /// </summary>
        const string Demo = "00000000-0000-0000-0000-000000000001";
        readonly PhoneFixture phone;
        /// <summary>
        /// The backend's state behind AppStart.Server. Every helper that reads or changes accounts
        /// and codes goes through it.
        /// </summary>
        readonly Server.State state = Server.ServerHost.StateOf(AppStart.Server);

        public AccountTests(PhoneFixture phone) => this.phone = phone;

        public void Dispose() => phone.AssertNoUiErrors();

        /// <summary>
        /// A nine-digit local number starting with 7. For example, "7" + 12345678 gives
        /// "712345678". It is random so each test gets a fresh number, and a fresh user name built
        /// from it.
        /// </summary>
        static string NewNumber() => "7" + Random.Shared.Next(10000000, 100000000);

        /// <summary>
        /// The number in the form the server stores and the UI shows, with Ethiopia's code:
        /// "712345678" becomes "+251-712345678".
        /// </summary>
        static string P(string number) => "+251-" + number;

        /// <summary>
        /// Serializes the registration fields and strips the closing brace. Callers close the
        /// object themselves, either with "}" alone or after appending a verificationCode field, as
        /// NewAccount does.
        /// </summary>
        static string Model(string user, string number) => JsonConvert.SerializeObject(new { UserName = user, FirstName = "Tigist", LastName = "Haile",
            Country = "Ethiopia", Gender = "Female", DateOfBirth = new DateTime(1990, 1, 1), Password = "Pass123", PhoneNumber = P(number) }).TrimEnd('}');

        // A new account (password Pass123) made through the API as the app makes it.
        (string User, string Number) NewAccount(bool confirmed = true, bool force = false)
        {
            // Registration runs in the app's order: RegistrationCheck, then a code request by SMS,
            // then RegisterAsync carrying that code. Each step must reply with the JSON string
            // "ok".
            var number = NewNumber();
            var user = "acc" + number;
            Assert.Equal("\"ok\"", Send("RegistrationCheck", Model(user, number) + "}"));
            Sms(number);
            Assert.Equal("\"ok\"", Send("RegisterAsync", Model(user, number) + ",\"verificationCode\":\"" + Code(number) + "\"}"));
            // The flags are overwritten after registering, so a test can start from an unconfirmed
            // phone or a forced password change. The lambda ends with an assignment, which becomes
            // its returned value.
            state.Change(() => { var a = Account(user); a.PhoneConfirmed = confirmed; return a.User.ForcePasswordChange = force; });
            return (user, number);
        }

        void Sms(string number) => Send("PhoneVerificationRequest", "{\"phoneNumber\":\"" + P(number) + "\"}");

        /// <summary>
        /// First throws if no account has this user name, so a mistyped name fails the test at
        /// once.
        /// </summary>
        Server.UserAccount Account(string user) => state.Read(() => state.Users.First(u => u.User.UserName == user));

        // The last code sent to the number, under Ethiopia's or another country's code.
        string Code(string number, string country = "+251") => state.Read(() => state.Codes.Last(c => c.Phone == country + "-" + number).Code);

        /// <summary>
        /// Moves the latest code's expiry to one second ago. The next verification with that same
        /// code is then answered with the expired-code alert the tests expect.
        /// </summary>
        void Expire(string number, string country = "+251") => state.Change(() => state.Codes.Last(c => c.Phone == country + "-" + number).Expires = DateTime.UtcNow.AddSeconds(-1));

        // A POST of the backend route as the app sends it; the reply's body.
        string Send(string route, string json) =>
            new HttpClient().PostAsync(phone.Api + "/" + route, new StringContent(json, System.Text.Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;

        /// <summary>
        /// Returns the raw reply body. Tests only look for "success" or "forbidden" in it.
        /// </summary>
        string Login(string user, string password) => Send("LoginAsync", JsonConvert.SerializeObject(new { userName = user, password }));

        /// <summary>
        /// An HS256 token whose only claim is unique_name, valid from hours−2 to hours from now.
        /// With hours −1 it was valid from three hours ago until one hour ago, so it is already
        /// expired.
        /// </summary>
        static string Token(string userId, int hours, string key) => new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
            claims: new[] { new Claim("unique_name", userId) }, notBefore: DateTime.UtcNow.AddHours(hours - 2), expires: DateTime.UtcNow.AddHours(hours),
            signingCredentials: new SigningCredentials(new SymmetricSecurityKey(Convert.FromBase64String(key)), SecurityAlgorithms.HmacSha256)));

        /// <summary>
        /// The default password is the one Model registers, so accounts from NewAccount can sign in
        /// without passing it.
        /// </summary>
        void SignIn(string user, string password = "Pass123") => phone.SignIn(user, password);

        /// <summary>
        /// Commands run one at a time in the order given. Each one completes before the next is
        /// sent.
        /// </summary>
        void Do(params string[] commands)
        {
            foreach (var command in commands)
                phone.Do(command);
        }

        // Types the code (or, with right false, another one) into the four boxes and taps Verify.
        void Verify(string number, bool right = true, string country = "+251")
        {
            // Code[i] is read for i 0 to 3, so the code is expected to have at least four
            // characters.
            var code = Code(number, country);
            // A wrong code is made to differ from the real one: "1111" unless the real code is
            // "1111", then "2222".
            if (!right)
                code = code == "1111" ? "2222" : "1111";
            // Code "4821" becomes "type box1 4", "type box2 8", "type box3 2", "type box4 1", "tap
            // Verify".
            Do(Enumerable.Range(0, 4).Select(i => "type box" + (i + 1) + " " + code[i]).Append("tap Verify").ToArray());
        }

        // Checks the alert shown and closes it.
        void Alert(string message)
        {
            // Compares against the last alert shown. A test that expects two alerts in a row must
            // call Alert twice, in the order they appear.
            Assert.Equal(message, phone.LastAlert.Message);
            Do("answer");
        }

        /// <summary>
        /// Finds the label by name and reads its text through phone.Get.
        /// </summary>
        string Text(string name) => phone.Get(() => phone.Find<Label>(name).Text);

        // Starts the app again over what the phone has stored.
        void Restart() => AppStart.StartApp(phone.Phone, phone.Api);

        /// <summary>
        /// True when any page in Screen.Chain is a HomeMenu, not only the top page.
        /// </summary>
        bool AtHome => phone.Get(Screen.Chain).Any(p => p is HomeMenu);

        [Fact]
        public void SplashRetriesAndOffersAnUpdate()
        {
            phone.StartApp();
            // Saved so the finally block can put back the culture changed further down.
            var culture = phone.Get(() => CultureInfo.CurrentCulture);
            try
            {
                // Port 1 on the loopback address, so the splash page's call fails and it shows the
                // connection error.
                AppStart.PointAt("http://127.0.0.1:1/api/1.7");
                phone.Run(() => Application.Current.MainPage = new NavigationPage(new SplashPage()));
                Assert.Equal("Connection Failed! Check your connection and try agian.", Text("noConnectionLabel"));
                AppStart.PointAt(phone.Api);
                // With this version set, the splash page offers an update after Retry reaches the
                // real backend.
                Environment.SetEnvironmentVariable("ZENTETO_APP_VERSION", "0.95");
                Do("tap Retry");
                Assert.Equal("New Version Available", phone.LastAlert.Title);
                // Choosing Later lets the app go on to the Welcome page instead of stopping at the
                // update offer.
                Do("answer Later");
                Assert.IsType<WelcomePage>(phone.Page);
                // A three-part version on a phone whose language writes decimals with a comma.
                Environment.SetEnvironmentVariable("ZENTETO_APP_VERSION", "0.9.5");
                // The culture is set on the UI side before the splash page is created, so its
                // version check runs under a culture that writes decimals with a comma.
                phone.Run(() =>
                {
                    CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                    Application.Current.MainPage = new NavigationPage(new SplashPage());
                });
                // Reads the top dialog directly. If no dialog is shown, the null-conditional turns
                // that into a failed comparison with null rather than an exception.
                Assert.Equal("New Version Available", phone.Phone.Dialogs.Top?.Title);
                Do("answer Later");
            }
            finally
            {
                // Restores the backend address, clears the version variable and puts back the
                // culture for the tests that follow.
                AppStart.PointAt(phone.Api);
                Environment.SetEnvironmentVariable("ZENTETO_APP_VERSION", null);
                phone.Run(() => CultureInfo.CurrentCulture = culture);
            }
        }

        [Fact]
        public void RestartKeepsTheSessionAndRenewsTheToken()
        {
            var (user, _) = NewAccount();
            SignIn(user);
            Restart();
            Assert.True(AtHome);
            // Replaces the stored token with one for this user, signed with the server's key, that
            // expired an hour ago.
            SecureStorage.SetAsync("token", Token(Account(user).User.Id, -1, state.JwtKey)).Wait();
            Restart();
            Assert.True(AtHome);
            // The stored token after the restart is valid beyond now, so the app replaced the
            // expired one at startup.
            Assert.True(new JwtSecurityTokenHandler().ReadJwtToken(phone.Stored("token")).ValidTo > DateTime.UtcNow);
        }

        [Fact]
        public void RestartWithAForeignOrUnrenewableTokenReturnsToWelcome()
        {
            var (user, _) = NewAccount();
            var id = Account(user).User.Id;
            // Two tokens, each expected to leave the app at the Welcome page. One is issued by the
            // server for the Demo id. The other is for this user's id, but signed with a key built
            // here rather than state.JwtKey and already expired.
            foreach (var token in new[] { Server.Auth.IssueToken(state, Demo), Token(id, -1, Convert.ToBase64String(new byte[64])) })
            {
                // Signs in again on each pass, because the previous pass ended with the session
                // cleared.
                SignIn(user);
                SecureStorage.SetAsync("token", token).Wait();
                Restart();
                Assert.IsType<WelcomePage>(phone.Page);
                // Besides showing Welcome, the app must have removed the stored UserId.
                Assert.Null(phone.Stored("UserId"));
            }
        }

        [Fact]
        public void RegistrationChecksFieldsAndOnlyALiveRightCodeCreatesTheAccount()
        {
            var number = NewNumber();
            phone.StartApp();
            // Next on an empty form shows the username error.
            Do("tap Register", "tap Next");
            Assert.Equal("*Username is required", Text("UserNamePlaceholderLabel"));
            // Picking the second country sets the shown code to +253.
            Do("tap \"down_arrow.png\"", "select CountriesList 1");
            Assert.Equal("+253", Text("CountryCode"));
            Do("tap \"down_arrow.png\"", "select CountriesList 0", "type UserName demo", "type FirstName Selam", "type LastName Girma",
                "type PhoneNumber 0911000000", "tap Next", "tap BirthDatePlaceholderLabel", "tap 1995", "tap Jun", "tap 15", "tap Ok",
                "pick GenderPicker 1", "type Password 123456", "type ConfirmPassword 123456", "tap \"Create Account\"");
            Assert.Equal("Password must be a combination of letter and digits.", Text("PasswordPlaceholderLabel"));
            Do("type Password abc123", "type ConfirmPassword abc123", "tap \"Create Account\"");
            // "demo" is already in use on the server.
            Alert("Username is already taken. please choose another.");
            // A new user name, but 0911000000 is already registered, so the phone check fails
            // next.
            Do("tap Back", "type UserName selam" + number, "tap Next", "tap \"Create Account\"");
            Alert("Phone number provided is already registered.");
            // The fresh number with the fourth country, whose code +254 is used for the sent code
            // and sms.log. The patient's country is later checked as Kenya.
            Do("tap Back", "type PhoneNumber " + number, "tap \"down_arrow.png\"", "select CountriesList 3", "tap Next", "tap \"Create Account\"");
            Assert.IsType<PhoneConfirmationPage>(phone.Page);
            // The backend records each SMS it sends in sms.log under the phone's data folder.
            Assert.Contains("to +254-" + number + ": Your verification code is " + Code(number, "+254"), File.ReadAllText(Path.Combine(phone.Data, "server", "sms.log")));

            // The order is wrong code, then an expired code, then a fresh code after Resend. Only
            // the last one completes registration.
            Verify(number, false, "+254");
            Alert("Invalid Code.");
            Expire(number, "+254");
            Verify(number, country: "+254");
            Alert("Code is expired. Resend code and try again.");
            // The test waits 30 before tapping Resend, which sends a new code to the same number.
            Do("wait 30", "tap btnResendCode");
            Verify(number, country: "+254");
            Alert("Your Registration is completed successfully. Now you can login to your account.");
            Assert.IsType<LoginPage>(phone.Page);
            // The account's patient record carries the first name typed and the country of the
            // fourth entry.
            var patient = state.Read(() => state.PatientOf(Account("selam" + number)));
            Assert.Equal(("Selam", "Kenya"), (patient.FirstName, patient.Country));
        }

        [Fact]
        public void UnconfirmedAccountVerifiesItsPhone()
        {
            // confirmed false leaves PhoneConfirmed unset, so signing in leads to phone
            // confirmation instead of home.
            var (user, number) = NewAccount(confirmed: false);
            SignIn(user);
            Assert.IsType<PhoneConfirmationPage>(phone.Page);
            Verify(number);
            Alert("Your Phone Number is verified successfully. Now you can login to your account.");
            // Verifying does not sign in. The user must sign in again to reach home.
            Do("type UserName " + user, "type Password Pass123", "tap \"Sign in\"");
            Assert.True(AtHome);
        }

        [Fact]
        public void ForcedPasswordChange()
        {
            var (user, _) = NewAccount(force: true);
            // Starts this account with an empty image on its patient record.
            state.Change(() => state.PatientOf(Account(user)).Image = "");
            SignIn(user);
            Assert.IsType<ChangePasswordPage>(phone.Page);
            // The confirmation differs from the new password by one character, so the page refuses
            // it before any call.
            Do("type OldPassword Pass123", "type NewPassword Fresh123", "type ConfirmNewPassword Fresh12", "tap \"Change Password\"");
            Assert.Equal("Password doesn't match", Text("ConfirmNewPasswordPlaceholderLabel"));
            Do("type ConfirmNewPassword Fresh123", "tap \"Change Password\"");
            Alert("Your Password is changed Succcessfully!");
            Assert.True(AtHome);
            // The server clears the force flag once the password is changed.
            Assert.False(Account(user).User.ForcePasswordChange);
            Assert.Contains("success", Login(user, "Fresh123"));
        }

        [Fact]
        public void ForgottenPasswordIsReset()
        {
            var (user, number) = NewAccount();
            phone.StartApp();
            // "12345" is refused locally. The frame turns to the error color instead of showing an
            // alert.
            Do("tap \"Sign in\"", "tap lblForgetPassword", "type PhoneNumber 12345", "tap Submit");
            Assert.Equal(Color.FromHex("FFCCCB"), phone.Get(() => phone.Find<Frame>("PhoneNumberFrame").BackgroundColor));
            // A leading "1" makes a number with no account, so the server's not-found alert is
            // shown.
            Do("type PhoneNumber 1" + number, "tap Submit");
            Alert("Account with provided phone number not found");
            Do("type PhoneNumber " + number, "tap Submit");
            Verify(number, false);
            Alert("Invalid Code. Please try again.");
            Expire(number);
            Verify(number);
            Alert("Code is expired. Resend code and try again.");
            // A new code: back to the number and submit it again.
            Do("back", "type PhoneNumber 0" + number, "tap Submit");
            Verify(number);
            // Only the new password is typed, so the mismatch message appears before the
            // confirmation is filled in.
            Do("type Password Reset123", "tap \"Set Password\"");
            Assert.Equal("Password doesn't match", Text("ConfirmPasswordPlaceholderLabel"));
            Do("type ConfirmPassword Reset123", "tap \"Set Password\"");
            Alert("Your Password is reseted successfully!. You can login with your new password.");
            Assert.IsType<LoginPage>(phone.Page);
            // After a reset, the old password is refused and only the new one logs in.
            Assert.Contains("forbidden", Login(user, "Pass123"));
            Assert.Contains("success", Login(user, "Reset123"));
        }

        [Fact]
        public void ChangePasswordNeedsTheCurrentOne()
        {
            var (user, _) = NewAccount();
            SignIn(user);
            // A wrong current password makes the server refuse the change, shown as the failure
            // alert.
            Do("menu Settings", "tap \"Change Password\"", "type OldPassword Wrong123", "type NewPassword Newer123", "type ConfirmNewPassword Newer123", "tap \"Change Password\"");
            Alert("Changing Password failed. Please try again.");
            // Only the current password is retyped. The new password fields keep what was typed
            // before.
            Do("type OldPassword Pass123", "tap \"Change Password\"");
            Alert("Your Password is changed Succcessfully!");
            Assert.Contains("success", Login(user, "Newer123"));
        }

        [Fact]
        public void AccountPageSavesTheProfile()
        {
            var (user, number) = NewAccount();
            SignIn(user);
            Do("menu Settings", "tap \"Account Settings\"");
            // The entry shows the local number without the +251- prefix.
            Assert.Equal(number, phone.Get(() => phone.Find<Entry>("PhoneNumber").Text));
            // The backend out of reach while saving: nothing is saved and the failure is shown.
            AppStart.PointAt("http://127.0.0.1:1/api/1.7");
            try
            {
                Do("tap Save");
            }
            finally
            {
                AppStart.PointAt(phone.Api);
            }
            Alert("Saving Information Failed Please Try again");
            // Typing FirstName with no text empties the field. Save then fails locally with the
            // required message, after the address and extra contact fields were filled.
            Do("tap lblAddress", "type Region Amhara", "tap lblAdditionalContact", "type PhoneNumberOne 0911000099", "tap lblPersonalInfo", "type FirstName", "tap Save");
            Assert.StartsWith("*First Name is required", Text("FirstNamePlaceholderLabel"));
            // A taken user name gives two alerts in order: the username message, then the general
            // save failure.
            Do("type FirstName Tigista", "type UserName demo", "tap Save");
            Alert("The username is already taken. Please choose another.");
            Alert("Saving Information Failed Please Try again");
            // The leading "0" form of the stored number is accepted as unchanged, so the save
            // succeeds without a phone confirmation step.
            Do("type UserName " + user, "type PhoneNumber 0" + number, "tap Save");
            Alert("Account Updated Succcessfully!");
            // The page holds what it saved: the address is still shown after a tab switch, and saved again.
            Do("tap lblIllnessInfo", "tap lblAddress");
            Assert.Equal("Amhara", phone.Get(() => phone.Find<Entry>("Region").Text));
            Do("tap Save");
            Alert("Account Updated Succcessfully!");
            Do("back");
            Assert.Equal("Tigista Haile", Text("lblFullName"));
            // Saved again from a fresh page whose other tabs were never opened.
            Do("tap \"Account Settings\"", "tap Save");
            Alert("Account Updated Succcessfully!");
            var patient = state.Read(() => state.PatientOf(Account(user)));
            Assert.Equal("Amhara", patient.Region);
            // The extra phone number is stored on a separate contact record, linked from the
            // patient by AdditionalContactId.
            Assert.Equal("0911000099", state.Read(() => state.AdditionalContacts.First(c => c.AdditionalContactId == patient.AdditionalContactId).PhoneNumberOne));
        }

        [Fact]
        public void PhoneNumberChangesWithItsCode()
        {
            var (user, _) = NewAccount();
            var number = NewNumber();
            SignIn(user);
            // Saving a different number leads to a confirmation page. The code goes to the new
            // number under +251.
            Do("menu Settings", "tap \"Account Settings\"", "type PhoneNumber " + number, "tap Save");
            Alert("Account Updated Succcessfully!");
            Assert.IsType<PhoneConfirmationLoggedPage>(phone.Page);
            Verify(number, false);
            Alert("Phone Number verification failed. Try again.");
            Verify(number);
            Alert("Phone Number verified.");
            // After verification both the server account and the phone's stored PhoneNumber hold
            // the new number in its +251- form.
            Assert.Equal(P(number), Account(user).User.PhoneNumber);
            Assert.Equal(P(number), phone.Stored("PhoneNumber"));
        }

        [Fact]
        public void ProfilePictureIsServed()
        {
            var (user, _) = NewAccount();
            var file = Path.Combine(phone.Data, "me.png");
            // A small file at a known path, so the bytes served back can be compared with it.
            File.WriteAllBytes(file, new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 });
            // With ZENTETO_PHOTO set to the file's path, tapping ppImage uploads it. The variable
            // is cleared even if a step fails.
            Environment.SetEnvironmentVariable("ZENTETO_PHOTO", file);
            try
            {
                SignIn(user);
                Do("menu Settings", "tap \"Account Settings\"", "tap ppImage");
            }
            finally
            {
                Environment.SetEnvironmentVariable("ZENTETO_PHOTO", null);
            }
            // The stored link must point under the backend's Uploads path, match the image shown,
            // and serve the exact bytes written.
            var link = phone.Stored("ImageLink");
            Assert.StartsWith(phone.Api + "/Uploads/", link);
            Assert.Equal(link, phone.Get(() => ((UriImageSource)phone.Find<Image>("ppImage").Source).Uri.AbsoluteUri));
            Assert.Equal(File.ReadAllBytes(file), new HttpClient().GetByteArrayAsync(link).Result);
        }

        [Fact]
        public void SettingsMenuOpensEachRow()
        {
            var (user, number) = NewAccount();
            SignIn(user);
            Do("menu Settings");
            // The settings header shows the account's full name and its number in +251- form.
            Assert.Equal("Tigist Haile", Text("lblFullName"));
            Assert.Equal(P(number), Text("lblPhoneNumber"));
            // Opening a link is written to the console as a "[browser] " line, so console output
            // is captured while the two link rows are tapped and restored afterwards.
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                Do("tap \"Privacy Policy\"", "tap \"Terms Of Use\"");
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("[browser] " + new Uri(App.PrivacyPolicyURL).AbsoluteUri, output.ToString());
            Assert.Contains("[browser] " + new Uri(App.TermsOfUseURL).AbsoluteUri, output.ToString());
            // Each remaining row must open its page type. "back" returns to the menu before the
            // next row is tapped.
            foreach (var (row, page) in new[] { ("About Us", typeof(AboutPage)), ("Account Settings", typeof(AccountPage)), ("Change Password", typeof(ChangePasswordPage)) })
            {
                Do("tap \"" + row + "\"");
                Assert.IsType(page, phone.Page);
                Do("back");
            }
        }

        [Fact]
        public void LogoutClearsTheSession()
        {
            var (user, _) = NewAccount();
            SignIn(user);
            // Logging out shows the login page and removes the stored token. A restart then starts
            // from Welcome instead of restoring a session.
            Do("menu Logout");
            Assert.IsType<LoginPage>(phone.Page);
            Assert.Null(phone.Stored("token"));
            Restart();
            Assert.IsType<WelcomePage>(phone.Page);
        }
    }
}
