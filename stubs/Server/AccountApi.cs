// Stands in for the app's backend: the start path and the account area (sign-in, tokens, sign-up with
// SMS phone verification, password reset and change, the user's and patient's profile, extra contacts
// and the profile picture).
using System.Security.Cryptography;
using ZenteTo.Models;

namespace Server
{
    public static class AccountApi
    {
        public static void Map(RouteGroupBuilder api, State state)
        {
            api.MapGet("CheckConnection", () => Http.Json(true));

            api.MapGet("GetPatientAppVersion", () => Http.Json(state.Read(() => state.AppVersion)));

            api.MapPost("LoginAsync", async (HttpContext ctx) =>
            {
                var args = await Http.Args(ctx);
                var userName = args.Arg("userName");
                var account = state.Read(() => ByUserName(state, userName));
                if (account == null || !Auth.CheckPassword(account, args.Arg("password")))
                    return Http.Json(new { status = "forbidden", token = (string)null });
                if (!account.PhoneConfirmed)
                    return Http.Json(new { status = "notconfirmed", token = (string)null });
                return Http.Json(new { status = "success", token = Auth.IssueToken(state, account.User.Id) });
            });

            api.MapPost("RefreshTokenAsync", async (HttpContext ctx) =>
            {
                var args = await Http.Args(ctx);
                var userId = args.Arg("userId");
                if (userId == null || Auth.TokenUser(state, args.Arg("token"), false) != userId)
                    return Results.StatusCode(401);
                return Http.Json(Auth.IssueToken(state, userId));
            });

            api.MapGet("GetUserDataByUserNameAsync", (HttpContext ctx) =>
            {
                var account = state.Read(() => ByUserName(state, Http.Query(ctx, "userName")));
                return account == null ? Results.NotFound() : Http.Json(account.User);
            });

            api.MapGet("GetUserDataAsync", (HttpContext ctx) =>
            {
                var userId = Http.Query(ctx, "userId");
                return Auth.Refuse(ctx, userId) ?? Http.Json(state.Read(() => state.UserById(userId).User));
            });

            api.MapPost("UpdateUserAsync", async (HttpContext ctx) =>
            {
                var user = await Http.Body<ApplicationUser>(ctx);
                var refused = Auth.Refuse(ctx, user?.Id);
                if (refused != null)
                    return refused;
                return Http.Json(state.Change(() =>
                {
                    var other = ByUserName(state, user.UserName);
                    if (string.IsNullOrWhiteSpace(user.UserName) || (other != null && other.User.Id != user.Id))
                        return "takenusername";
                    var phoneOwner = ByPhone(state, user.PhoneNumber);
                    if (phoneOwner != null && phoneOwner.User.Id != user.Id)
                        return "takenphone";
                    var stored = state.UserById(user.Id).User;
                    stored.UserName = user.UserName;
                    stored.FirstName = user.FirstName;
                    stored.LastName = user.LastName;
                    stored.Email = user.Email;
                    return "ok";
                }));
            });

            api.MapPost("RegistrationCheck", async (HttpContext ctx) =>
            {
                var model = await Http.Body<RegistrationModel>(ctx);
                if (model == null || string.IsNullOrWhiteSpace(model.PhoneNumber))
                    return Results.BadRequest();
                return Http.Json(state.Read(() =>
                {
                    var taken = Taken(state, model.UserName, model.PhoneNumber);
                    if (taken == null)
                        state.PendingRegistrations.Add(model.PhoneNumber);
                    return taken ?? "ok";
                }));
            });

            api.MapPost("PhoneVerificationRequest", async (HttpContext ctx) =>
            {
                var phone = (await Http.Args(ctx)).Arg("phoneNumber");
                var caller = Auth.UserId(ctx);
                return Http.Json(state.Change(() =>
                {
                    if (string.IsNullOrWhiteSpace(phone))
                        return false;
                    var owner = ByPhone(state, phone);
                    string purpose;
                    // A new account's phone, or the phone of an account that never confirmed it.
                    if ((owner == null && state.PendingRegistrations.Contains(phone)) || (owner != null && !owner.PhoneConfirmed))
                        purpose = "register";
                    // A signed-in user moving to a phone no one else has.
                    else if (caller != null && (owner == null || owner.User.Id == caller))
                        purpose = "phone";
                    else
                        return false;
                    SendCode(state, phone, purpose, "Your verification code is {0}.");
                    return true;
                }));
            });

            api.MapPost("RegisterAsync", async (HttpContext ctx) =>
            {
                var model = await Http.Body<RegistrationModel>(ctx);
                if (model == null || string.IsNullOrWhiteSpace(model.PhoneNumber) || string.IsNullOrEmpty(model.Password))
                    return Results.BadRequest();
                var account = new UserAccount
                {
                    User = new ApplicationUser
                    {
                        Id = Guid.NewGuid().ToString(),
                        UserName = model.UserName,
                        FirstName = model.FirstName,
                        LastName = model.LastName,
                        Email = model.Email,
                        PhoneNumber = model.PhoneNumber,
                    },
                    PhoneConfirmed = true,
                };
                Auth.SetPassword(account, model.Password);
                return Http.Json(state.Change(() =>
                {
                    var check = CheckCode(state, model.PhoneNumber, "register", model.verificationCode);
                    if (check != "ok")
                        return check == "expired" ? "expired" : "invalidcode";
                    var taken = Taken(state, model.UserName, model.PhoneNumber);
                    if (taken != null)
                        return taken;
                    var patient = new Patient
                    {
                        PatientId = state.Patients.Select(p => p.PatientId).DefaultIfEmpty(0).Max() + 1,
                        CardNumber = NextCardNumber(state),
                        FirstName = model.FirstName,
                        LastName = model.LastName,
                        Gender = model.Gender,
                        DateOfBirth = model.DateOfBirth,
                        Country = model.Country,
                    };
                    account.PatientId = patient.PatientId;
                    state.Patients.Add(patient);
                    state.Users.Add(account);
                    UseCode(state, model.PhoneNumber, "register");
                    state.PendingRegistrations.Remove(model.PhoneNumber);
                    return "ok";
                }));
            });

            api.MapPost("VerifyPhone", async (HttpContext ctx) =>
            {
                var args = await Http.Args(ctx);
                var userId = args.Arg("userId");
                var phone = args.Arg("phoneNumber");
                var account = state.Read(() => state.UserById(userId));
                if (account == null || string.IsNullOrWhiteSpace(phone))
                    return Results.NotFound();
                // A confirmed account changes its phone only when signed in.
                var purpose = account.PhoneConfirmed ? "phone" : "register";
                if (purpose == "phone")
                {
                    var refused = Auth.Refuse(ctx, userId);
                    if (refused != null)
                        return refused;
                }
                return Http.Json(state.Change(() =>
                {
                    var check = CheckCode(state, phone, purpose, args.Arg("code"));
                    if (check != "ok")
                        return check == "expired" ? "expired" : "invalidcode";
                    var owner = ByPhone(state, phone);
                    if (owner != null && owner != account)
                        return "takenphone";
                    account.User.PhoneNumber = phone;
                    account.PhoneConfirmed = true;
                    UseCode(state, phone, purpose);
                    return "ok";
                }));
            });

            api.MapPost("ForgetPassword", async (HttpContext ctx) =>
            {
                var phone = (await Http.Args(ctx)).Arg("phoneNumber");
                return Http.Json(state.Change<object>(() =>
                {
                    var account = ByPhone(state, phone);
                    if (account == null)
                        return "notfound";
                    SendCode(state, phone, "reset", "Your password reset code is {0}.");
                    return new PhoneVerify { UserId = account.User.Id, PhoneNumber = phone };
                }));
            });

            api.MapPost("VerifyResetCode", async (HttpContext ctx) =>
            {
                var args = await Http.Args(ctx);
                return Http.Json(state.Read(() =>
                {
                    var account = state.UserById(args.Arg("userId"));
                    if (account == null || account.User.PhoneNumber != args.Arg("phoneNumber"))
                        return "invalid";
                    return CheckCode(state, account.User.PhoneNumber, "reset", args.Arg("code"));
                }));
            });

            api.MapPost("SetNewPassword", async (HttpContext ctx) =>
            {
                var model = await Http.Body<SetNewPassword>(ctx);
                var account = state.Read(() => state.UserById(model?.userId));
                if (account == null || string.IsNullOrEmpty(model.password))
                    return Http.Json(false);
                var changed = new UserAccount();
                Auth.SetPassword(changed, model.password);
                return Http.Json(state.Change(() =>
                {
                    var phone = account.User.PhoneNumber;
                    if (CheckCode(state, phone, "reset", model.verificationCode) != "ok")
                        return false;
                    account.PasswordSalt = changed.PasswordSalt;
                    account.PasswordHash = changed.PasswordHash;
                    account.User.ForcePasswordChange = false;
                    UseCode(state, phone, "reset");
                    return true;
                }));
            });

            api.MapPost("ChangePassword", async (HttpContext ctx) =>
            {
                var userId = Http.Query(ctx, "userId");
                var refused = Auth.Refuse(ctx, userId);
                if (refused != null)
                    return refused;
                var model = await Http.Body<ChangePassword>(ctx);
                var account = state.Read(() => state.UserById(userId));
                if (model == null || string.IsNullOrEmpty(model.NewPassword) || !Auth.CheckPassword(account, model.CurrentPassword))
                    return Http.Json(false);
                var changed = new UserAccount();
                Auth.SetPassword(changed, model.NewPassword);
                return Http.Json(state.Change(() =>
                {
                    account.PasswordSalt = changed.PasswordSalt;
                    account.PasswordHash = changed.PasswordHash;
                    account.User.ForcePasswordChange = false;
                    return true;
                }));
            });

            api.MapGet("GetAllPatientDataByUserIdAsync", (HttpContext ctx) =>
            {
                var userId = Http.Query(ctx, "userId");
                return Auth.Refuse(ctx, userId) ?? Http.Json(state.Read(() => state.PatientOf(state.UserById(userId))));
            });

            api.MapGet("GetAllPatientDataAsync", (HttpContext ctx) =>
            {
                var patient = CallerPatient(ctx, state);
                if (patient == null)
                    return Results.StatusCode(401);
                return patient.PatientId.ToString() == Http.Query(ctx, "patientId") ? Http.Json(patient) : Results.StatusCode(403);
            });

            api.MapPost("UpdatePatientAsync", async (HttpContext ctx) =>
            {
                var stored = CallerPatient(ctx, state);
                if (stored == null)
                    return Results.StatusCode(401);
                var patient = await Http.Body<Patient>(ctx);
                if (patient == null || patient.PatientId != stored.PatientId)
                    return Results.StatusCode(403);
                return Http.Json(state.Change(() =>
                {
                    patient.CardNumber = stored.CardNumber;
                    patient.AdditionalContactId = stored.AdditionalContactId;
                    patient.IsDependant = stored.IsDependant;
                    patient.IsSponser = stored.IsSponser;
                    state.Patients[state.Patients.IndexOf(stored)] = patient;
                    return true;
                }));
            });

            api.MapGet("GetAllAdditionalInfoAsync", (HttpContext ctx) =>
            {
                var patient = CallerPatient(ctx, state);
                if (patient == null)
                    return Results.StatusCode(401);
                var contact = state.Read(() => OwnContact(state, patient, Http.Query(ctx, "additionalContactId")));
                return contact == null ? Results.NotFound() : Http.Json(contact);
            });

            api.MapPost("UpdateAditionalInfo", async (HttpContext ctx) =>
            {
                var patient = CallerPatient(ctx, state);
                if (patient == null)
                    return Results.StatusCode(401);
                var args = await Http.Args(ctx);
                var contact = state.Change(() =>
                {
                    var c = OwnContact(state, patient, args.Arg("additionalContactId"));
                    if (c != null)
                        SetPhones(c, args);
                    return c;
                });
                return contact == null ? Results.NotFound() : Http.Json(contact);
            });

            api.MapPost("AddAditionalInfo", async (HttpContext ctx) =>
            {
                var patient = CallerPatient(ctx, state);
                if (patient == null)
                    return Results.StatusCode(401);
                var args = await Http.Args(ctx);
                return Http.Json(state.Change(() =>
                {
                    var contact = new AdditionalContact
                    {
                        AdditionalContactId = state.AdditionalContacts.Select(c => c.AdditionalContactId).DefaultIfEmpty(0).Max() + 1,
                    };
                    SetPhones(contact, args);
                    state.AdditionalContacts.Add(contact);
                    patient.AdditionalContactId = contact.AdditionalContactId;
                    return contact;
                }));
            });

            api.MapPost("ProfilePictureUpload", async (HttpContext ctx) =>
            {
                var patient = CallerPatient(ctx, state);
                if (patient == null)
                    return Results.StatusCode(401);
                var file = ctx.Request.HasFormContentType ? (await ctx.Request.ReadFormAsync()).Files["file"] : null;
                if (file == null)
                    return Results.BadRequest();
                var path = await Files.Store(state, file, Http.Query(ctx, "fileName"));
                state.Change(() => patient.Image = path);
                return Http.Json(path);
            });
        }

        static UserAccount ByUserName(State state, string userName) =>
            userName == null ? null : state.Users.FirstOrDefault(u => string.Equals(u.User.UserName, userName, StringComparison.OrdinalIgnoreCase));

        static UserAccount ByPhone(State state, string phone) =>
            phone == null ? null : state.Users.FirstOrDefault(u => u.User.PhoneNumber == phone);

        // "takenusername", "takenphone" or null.
        static string Taken(State state, string userName, string phone)
        {
            if (string.IsNullOrWhiteSpace(userName) || ByUserName(state, userName) != null)
                return "takenusername";
            return ByPhone(state, phone) != null ? "takenphone" : null;
        }

        // The patient profile of the call's signed-in user, or null.
        static Patient CallerPatient(HttpContext ctx, State state)
        {
            var userId = Auth.UserId(ctx);
            return userId == null ? null : state.Read(() => state.PatientOf(state.UserById(userId)));
        }

        static AdditionalContact OwnContact(State state, Patient patient, string id) =>
            patient.AdditionalContactId?.ToString() == id
                ? state.AdditionalContacts.FirstOrDefault(c => c.AdditionalContactId == patient.AdditionalContactId)
                : null;

        static void SetPhones(AdditionalContact contact, Newtonsoft.Json.Linq.JObject args)
        {
            contact.PhoneNumberOne = args.Arg("phoneNumberOne");
            contact.PhoneNumberTwo = args.Arg("phoneNumberTwo");
            contact.PhoneNumberThree = args.Arg("phoneNumberThree");
            contact.PhoneNumberFour = args.Arg("phoneNumberFour");
        }

        static string NextCardNumber(State state) =>
            (state.Patients.Select(p => int.TryParse(p.CardNumber, out var n) ? n : 0).DefaultIfEmpty(0).Max(n => Math.Max(n, 100000)) + 1).ToString();

        // Sends a new 4-digit code for the phone and purpose, replacing any earlier one. Call under the lock.
        static void SendCode(State state, string phone, string purpose, string text)
        {
            var code = RandomNumberGenerator.GetInt32(0, 10000).ToString("D4");
            state.Codes.RemoveAll(c => c.Phone == phone && c.Purpose == purpose);
            state.Codes.Add(new SmsCode { Phone = phone, Purpose = purpose, Code = code, Expires = DateTime.UtcNow + state.CodeLifetime });
            state.Sms.Send(phone, string.Format(text, code));
        }

        // "ok", "expired" or "invalid". Call under the lock.
        static string CheckCode(State state, string phone, string purpose, string code)
        {
            var sent = state.Codes.FirstOrDefault(c => c.Phone == phone && c.Purpose == purpose);
            if (sent == null || code == null || sent.Code != code.Trim())
                return "invalid";
            return sent.Expires < DateTime.UtcNow ? "expired" : "ok";
        }

        static void UseCode(State state, string phone, string purpose) =>
            state.Codes.RemoveAll(c => c.Phone == phone && c.Purpose == purpose);
    }
}
