/*
 * Routes every backend call through a few private helpers, so each public method is one line
 * naming its route and arguments. GetAsync and PostAsync go through SendAsync, which builds the
 * URL with Query, attaches the token that LoginAsync saved in SecureStorage, and returns the raw
 * body. Parse then deserializes that body. Because SendAsync and Parse both swallow errors, a
 * network failure, an error status and unreadable JSON cannot be told apart by callers. Route
 * names are string literals, so renaming a C# method leaves its endpoint unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using ZenteTo.Models;

namespace ZenteTo.Services
{
    /// <summary>
    /// REST client of the backend at App.baseUrl. Each method calls {App.baseUrl}/{MethodName}: reads are
    /// GET with their arguments in the query string, writes are POST with a JSON body. Every call sends the
    /// stored token as a bearer token. Failures give null, false, or an empty list for the medical records.
    /// </summary>
    public class ApiServices
    {
        /// <summary>
        /// One client serves every instance and every call; it carries no default headers, because
        /// the token is attached to each request.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        #region helpers

        /// <summary>
        /// Turns the public properties of an anonymous object into query parameters, so the C#
        /// names become the parameter names. For example, new { userId } sends userId, and renaming
        /// that argument renames the parameter the server sees.
        /// </summary>
        private static string Query(object args)
        {
            if (args == null)
            {
                return "";
            }
            // Skips properties whose value is null, then formats each remaining value with the
            // invariant culture and escapes it. For example, new { query = "a b" } gives
            // ?query=a%20b, and new { notificationId = 7 } gives ?notificationId=7.
            var pairs = args.GetType().GetProperties()
                .Where(p => p.GetValue(args) != null)
                .Select(p => p.Name + "=" + Uri.EscapeDataString(Convert.ToString(p.GetValue(args), System.Globalization.CultureInfo.InvariantCulture)));
            var query = string.Join("&", pairs);
            // When every property is null, the result is an empty string rather than a lone
            // question mark.
            return query.Length > 0 ? "?" + query : "";
        }

        // Sends one request and returns the response body, or null on any failure.
        private static async Task<string> SendAsync(HttpMethod method, string name, object query, HttpContent content)
        {
            try
            {
                var request = new HttpRequestMessage(method, App.baseUrl + "/" + name + Query(query)) { Content = content };
                string token = null;
                // A storage read that throws is treated like a missing token, and the request then
                // goes out with no Authorization header.
                try
                {
                    token = await SecureStorage.GetAsync("token");
                }
                catch { }
                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                }
                // The response is disposed as soon as its body has been read into a string.
                using (var response = await client.SendAsync(request))
                {
                    // Any status outside 2xx returns null without reading the body, so server
                    // error text never reaches callers.
                    if (!response.IsSuccessStatusCode)
                    {
                        return null;
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch
            {
                // Timeouts, network errors and malformed URLs also end here as null.
                return null;
            }
        }

        private static T Parse<T>(string json)
        {
            try
            {
                // A null body from a failed request short-circuits to default(T). For bool that is
                // false, so a false result can mean either a server refusal or a failed call.
                return json == null ? default(T) : JsonConvert.DeserializeObject<T>(json);
            }
            catch
            {
                // Bodies that don't deserialize to T also give default(T) instead of throwing.
                return default(T);
            }
        }

        private static StringContent Json(object body)
        {
            // A null body is sent as the empty JSON object {} rather than as null, so every POST
            // carries a JSON body.
            return new StringContent(JsonConvert.SerializeObject(body ?? new { }), Encoding.UTF8, "application/json");
        }

        private static async Task<T> GetAsync<T>(string name, object query = null)
        {
            return Parse<T>(await SendAsync(HttpMethod.Get, name, query, null));
        }

        /// <summary>
        /// The body's JSON property names are the C# names, so new { userName, password }
        /// serializes as userName and password; renaming a parameter changes the JSON the server
        /// receives.
        /// </summary>
        private static async Task<T> PostAsync<T>(string name, object body, object query = null)
        {
            return Parse<T>(await SendAsync(HttpMethod.Post, name, query, Json(body)));
        }

        // Lists of medical records come back empty rather than null.
        private static async Task<T> GetListAsync<T>(string name, object query) where T : new()
        {
            // A null result, from a failed call or a JSON null body, becomes a fresh empty
            // collection, so callers can't tell a failure from an empty record list.
            return (await GetAsync<T>(name, query)) ?? new T();
        }

        // The body is either a JSON string (a status) or the model.
        private static async Task<dynamic> PostDynamicAsync<TModel>(string name, object body)
        {
            // Parsed as a JToken first so its shape can be checked before choosing the result
            // type.
            var token = Parse<JToken>(await SendAsync(HttpMethod.Post, name, null, Json(body)));
            try
            {
                if (token == null || token.Type == JTokenType.Null)
                {
                    // A failed call and a literal JSON null both return null.
                    return null;
                }
                if (token.Type == JTokenType.String)
                {
                    // A JSON string comes back as a plain C# string, so callers must test the
                    // runtime type of the dynamic result.
                    return (string)token;
                }
                // Any other shape is converted to TModel; if that conversion fails, the method
                // returns null.
                return token.ToObject<TModel>();
            }
            catch
            {
                return null;
            }
        }

        private static async Task<T> PostFileAsync<T>(string name, Stream stream, string fileName, object data, object query = null)
        {
            // Builds up to two parts: the data object as JSON under the name data, and the stream
            // under the name file; either one is left out when null.
            var content = new MultipartFormDataContent();
            if (data != null)
            {
                content.Add(new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json"), "data");
            }
            if (stream != null)
            {
                // A null fileName is sent as file; ConfirmBankPayment and
                // ConfirmPackageBankPayment always send slip.jpg.
                content.Add(new StreamContent(stream), "file", fileName ?? "file");
            }
            return Parse<T>(await SendAsync(HttpMethod.Post, name, query, content));
        }

        #endregion

        #region account

        public async Task<string> LoginAsync(string userName, string password)
        {
            // When the call fails, result is null, so both status and token are null and the
            // method returns null.
            var result = await PostAsync<JObject>("LoginAsync", new { userName, password });
            var status = (string)result?["status"];
            var token = (string)result?["token"];
            // The token is stored only when the status is success and the token is non-empty.
            // Otherwise any token stored earlier stays in place, and later calls keep sending it.
            if (status == "success" && !string.IsNullOrEmpty(token))
            {
                await SecureStorage.SetAsync("token", token);
            }
            // Callers receive the raw status value whatever it is, or null on failure.
            return status;
        }

        /// <summary>
        /// Unlike LoginAsync, this method does not write the returned string to SecureStorage.
        /// </summary>
        public Task<string> RefreshTokenAsync(string userId, string token) => PostAsync<string>("RefreshTokenAsync", new { userId, token });

        /// <summary>
        /// False covers both a server reply of false and any failed request.
        /// </summary>
        public Task<bool> CheckConnection() => GetAsync<bool>("CheckConnection");

        public Task<AppVersion> GetPatientAppVersion() => GetAsync<AppVersion>("GetPatientAppVersion");

        public Task<ApplicationUser> GetUserDataByUserNameAsync(string userName) => GetAsync<ApplicationUser>("GetUserDataByUserNameAsync", new { userName });

        public Task<ApplicationUser> GetUserDataAsync(string userId) => GetAsync<ApplicationUser>("GetUserDataAsync", new { userId });

        public Task<string> UpdateUserAsync(ApplicationUser user) => PostAsync<string>("UpdateUserAsync", user);

        public Task<string> RegistrationCheck(RegistrationModel model) => PostAsync<string>("RegistrationCheck", model);

        public Task<bool> PhoneVerificationRequest(string phoneNumber) => PostAsync<bool>("PhoneVerificationRequest", new { phoneNumber });

        public Task<string> RegisterAsync(RegistrationModel model) => PostAsync<string>("RegisterAsync", model);

        public Task<string> VerifyPhone(string userId, string phoneNumber, string code) => PostAsync<string>("VerifyPhone", new { userId, phoneNumber, code });

        /// <summary>
        /// The result is a status string, a PhoneVerify or null, so test its runtime type before
        /// using it.
        /// </summary>
        public Task<dynamic> ForgetPassword(string phoneNumber) => PostDynamicAsync<PhoneVerify>("ForgetPassword", new { phoneNumber });

        public Task<string> VerifyResetCode(string userId, string phoneNumber, string code) => PostAsync<string>("VerifyResetCode", new { userId, phoneNumber, code });

        public Task<bool> SetNewPassword(SetNewPassword model) => PostAsync<bool>("SetNewPassword", model);

        /// <summary>
        /// userId goes in the query string, and the ChangePassword model goes in the JSON body.
        /// </summary>
        public Task<bool> ChangePassword(string userId, ChangePassword model) => PostAsync<bool>("ChangePassword", model, new { userId });

        #endregion

        #region patient

        public Task<Patient> GetAllPatientDataByUserIdAsync(string userId) => GetAsync<Patient>("GetAllPatientDataByUserIdAsync", new { userId });

        public Task<Patient> GetAllPatientDataAsync(string patientId) => GetAsync<Patient>("GetAllPatientDataAsync", new { patientId });

        public Task<bool> UpdatePatientAsync(Patient patient) => PostAsync<bool>("UpdatePatientAsync", patient);

        public Task<AdditionalContact> GetAllAdditionalInfoAsync(string additionalContactId) => GetAsync<AdditionalContact>("GetAllAdditionalInfoAsync", new { additionalContactId });

        public Task<AdditionalContact> UpdateAditionalInfo(string additionalContactId, string phoneNumberOne, string phoneNumberTwo, string phoneNumberThree, string phoneNumberFour)
            => PostAsync<AdditionalContact>("UpdateAditionalInfo", new { additionalContactId, phoneNumberOne, phoneNumberTwo, phoneNumberThree, phoneNumberFour });

        public Task<AdditionalContact> AddAditionalInfo(string phoneNumberOne, string phoneNumberTwo, string phoneNumberThree, string phoneNumberFour)
            => PostAsync<AdditionalContact>("AddAditionalInfo", new { phoneNumberOne, phoneNumberTwo, phoneNumberThree, phoneNumberFour });

        /// <summary>
        /// Sends the file name twice, as the fileName query parameter and as the multipart file
        /// name, and sends no data part.
        /// </summary>
        public Task<string> ProfilePictureUpload(Stream stream, string fileName) => PostFileAsync<string>("ProfilePictureUpload", stream, fileName, null, new { fileName });

        #endregion

        #region family, dependants and sponsors

        /// <summary>
        /// Unlike the medical-record lists, a failure here returns null rather than an empty
        /// collection.
        /// </summary>
        public Task<ObservableCollection<FamilyMember>> GetFamilyMembers() => GetAsync<ObservableCollection<FamilyMember>>("GetFamilyMembers");

        public Task<bool> RegisterFamilyMember(FamilyMember familyMember) => PostAsync<bool>("RegisterFamilyMember", familyMember);

        public Task<bool> UpdateFamilyMember(FamilyMember familyMember) => PostAsync<bool>("UpdateFamilyMember", familyMember);

        public Task<ObservableCollection<DependantInformation>> GetDependantUnderSponser(string patientId) => GetAsync<ObservableCollection<DependantInformation>>("GetDependantUnderSponser", new { patientId });

        public Task<List<DependantInformation>> GetSponsersOfDependent(string patientId) => GetAsync<List<DependantInformation>>("GetSponsersOfDependent", new { patientId });

        public Task<DependantInformation> GetDependantInformation(string query) => GetAsync<DependantInformation>("GetDependantInformation", new { query });

        public Task<bool> AddDependant(SponserAndDependant sponserAndDependant) => PostAsync<bool>("AddDependant", sponserAndDependant);

        public Task<bool> DeleteSponserDependant(SponserAndDependant sponserAndDependant) => PostAsync<bool>("DeleteSponserDependant", sponserAndDependant);

        public Task<string> GetPatientUserId(string patientId) => GetAsync<string>("GetPatientUserId", new { patientId });

        #endregion

        #region services and requests

        public Task<List<MedicalService>> GetServicesList() => GetAsync<List<MedicalService>>("GetServicesList");

        public Task<ObservableCollection<MedicalCategoriesWithServices>> GetMedicalServiceCategories() => GetAsync<ObservableCollection<MedicalCategoriesWithServices>>("GetMedicalServiceCategories");

        public Task<List<WelrenexPhoneNumber>> GetWelrenexPhones() => GetAsync<List<WelrenexPhoneNumber>>("GetWelrenexPhones");

        public Task<string> GetActiveRequestCount() => GetAsync<string>("GetActiveRequestCount");

        public Task<List<ActiveHcp>> GetActiveHcps() => GetAsync<List<ActiveHcp>>("GetActiveHcps");

        public Task<RequestInfo> CreateServiceRequest(MedicalRequestInformation medicalRequestInformation) => PostAsync<RequestInfo>("CreateServiceRequest", medicalRequestInformation);

        public Task<RequestInfo> CreateFamilyMemberServiceRequest(FamilyMedicalRequestInformation familyMedicalRequestInformation) => PostAsync<RequestInfo>("CreateFamilyMemberServiceRequest", familyMedicalRequestInformation);

        public Task<RequestInfo> RefreshRequest(RequestInfo requestInfo) => PostAsync<RequestInfo>("RefreshRequest", requestInfo);

        public Task<RequestInfo> RefreshFMRequest(RequestInfo requestInfo) => PostAsync<RequestInfo>("RefreshFMRequest", requestInfo);

        public Task<List<PatientRequestInformation>> GetListOfRequestHistory() => GetAsync<List<PatientRequestInformation>>("GetListOfRequestHistory");

        public Task<bool> CreateFeedbackAndRating(FeedbackInfo feedbackInfo) => PostAsync<bool>("CreateFeedbackAndRating", feedbackInfo);

        public Task<ObservableCollection<AppointmentModel>> GetUserAppointments() => GetAsync<ObservableCollection<AppointmentModel>>("GetUserAppointments");

        #endregion

        #region packages, subscriptions and payments

        public Task<List<PackageInformation>> GetPackages() => GetAsync<List<PackageInformation>>("GetPackages");

        /// <summary>
        /// Returns a status string, a UserPackageInformation or null on failure.
        /// </summary>
        public Task<dynamic> BuyPackage(UserPackageInformation userPackageInformation) => PostDynamicAsync<UserPackageInformation>("BuyPackage", userPackageInformation);

        public Task<List<SingleUserPackageInformation>> GetUserPackages() => GetAsync<List<SingleUserPackageInformation>>("GetUserPackages");

        public Task<List<SubscriptionPlanInformation>> GetSubscriptionPlans() => GetAsync<List<SubscriptionPlanInformation>>("GetSubscriptionPlans");

        /// <summary>
        /// The body is a SubscriptionInformation, but an object reply is read as a
        /// UserSubscriptionPayment; a string reply stays a string.
        /// </summary>
        public Task<dynamic> CreateSubscription(SubscriptionInformation subscriptionInformation) => PostDynamicAsync<UserSubscriptionPayment>("CreateSubscription", subscriptionInformation);

        public Task<List<UserSubscriptionInformation>> GetUserSubscribedServices() => GetAsync<List<UserSubscriptionInformation>>("GetUserSubscribedServices");

        public Task<List<UserSubscriptionInformation>> GetUserSubscriptionServices() => GetAsync<List<UserSubscriptionInformation>>("GetUserSubscriptionServices");

        public Task<List<Bank>> GetBanks() => GetAsync<List<Bank>>("GetBanks");

        public Task<WelrenexProfile> GetWelrenexProfile() => GetAsync<WelrenexProfile>("GetWelrenexProfile");

        /// <summary>
        /// Sends bankPayment as the JSON data part and the slip image as the file part; any failure
        /// yields false.
        /// </summary>
        public Task<bool> ConfirmBankPayment(BankPayment bankPayment, Stream stream) => PostFileAsync<bool>("ConfirmBankPayment", stream, "slip.jpg", bankPayment);

        public Task<bool> ConfirmPackageBankPayment(BankPayment bankPayment, Stream stream) => PostFileAsync<bool>("ConfirmPackageBankPayment", stream, "slip.jpg", bankPayment);

        public Task<List<string>> GetCurrencies() => GetAsync<List<string>>("GetCurrencies");

        public Task<bool> MakeStripePayment(StripeInformation stripeInformation) => PostAsync<bool>("MakeStripePayment", stripeInformation);

        public Task<bool> MakePackageStripePayment(StripeInformation stripeInformation) => PostAsync<bool>("MakePackageStripePayment", stripeInformation);

        #endregion

        #region wallet

        public Task<Wallet> GetUserWallet(string userId) => GetAsync<Wallet>("GetUserWallet", new { userId });

        public Task<Wallet> CreateWallet(string userId) => PostAsync<Wallet>("CreateWallet", new { userId });

        public Task<List<WalletHistory>> GetWalletHistory() => GetAsync<List<WalletHistory>>("GetWalletHistory");

        /// <summary>
        /// amount travels as a JSON number in the body, not in the query string.
        /// </summary>
        public Task<WalletHistory> DepositMoney(decimal amount) => PostAsync<WalletHistory>("DepositMoney", new { amount });

        public Task<WalletHistory> WithdrawMoney(decimal amount) => PostAsync<WalletHistory>("WithdrawMoney", new { amount });

        public Task<WalletHistory> WalletTransfer(string receiverId, decimal amount) => PostAsync<WalletHistory>("WalletTransfer", new { receiverId, amount });

        #endregion

        #region medical records

        /// <summary>
        /// From here on, record lists go through GetListAsync, so a failed call gives an empty
        /// collection. GetMedicalHistoryHCPName and the last three methods of this region use
        /// GetAsync and return null instead.
        /// </summary>
        public Task<ObservableCollection<MedicalHistory>> RetriveUserMedicalHistories(string patientId) => GetListAsync<ObservableCollection<MedicalHistory>>("RetriveUserMedicalHistories", new { patientId });

        /// <summary>
        /// The int id is formatted with the invariant culture, so 15 becomes ?familyMemberId=15.
        /// </summary>
        public Task<ObservableCollection<MedicalHistory>> RetriveFMMedicalHistories(int familyMemberId) => GetListAsync<ObservableCollection<MedicalHistory>>("RetriveFMMedicalHistories", new { familyMemberId });

        public Task<string> GetMedicalHistoryHCPName(int medicalHistoryId) => GetAsync<string>("GetMedicalHistoryHCPName", new { medicalHistoryId });

        public Task<List<VitalSign>> RetrieveVitalSign(int medicalHistoryId) => GetListAsync<List<VitalSign>>("RetrieveVitalSign", new { medicalHistoryId });

        public Task<List<Assessment>> RetrieveAssessments(int medicalHistoryId) => GetListAsync<List<Assessment>>("RetrieveAssessments", new { medicalHistoryId });

        public Task<List<Plan>> RetrievePlans(int medicalHistoryId) => GetListAsync<List<Plan>>("RetrievePlans", new { medicalHistoryId });

        public Task<List<MedicalSummary>> RetrieveMedicalSummaries(int medicalHistoryId) => GetListAsync<List<MedicalSummary>>("RetrieveMedicalSummaries", new { medicalHistoryId });

        public Task<List<LabOrderInformation>> RetrieveLaboratoryOrderRequests(int medicalHistoryId) => GetListAsync<List<LabOrderInformation>>("RetrieveLaboratoryOrderRequests", new { medicalHistoryId });

        public Task<List<ImagingOrderInfomation>> RetrieveImagingOrderRequests(int medicalHistoryId) => GetListAsync<List<ImagingOrderInfomation>>("RetrieveImagingOrderRequests", new { medicalHistoryId });

        public Task<List<Prescription>> RetrievePrescriptions(int medicalHistoryId) => GetListAsync<List<Prescription>>("RetrievePrescriptions", new { medicalHistoryId });

        public Task<List<AppointmentInfo>> GetAppointmentInfos(int medicalHistoryId) => GetListAsync<List<AppointmentInfo>>("GetAppointmentInfos", new { medicalHistoryId });

        public Task<List<PrescriptionInfo>> GetLatestPrescription() => GetAsync<List<PrescriptionInfo>>("GetLatestPrescription");

        public Task<ObservableCollection<ImagingResultInfo>> GetImagingResults() => GetAsync<ObservableCollection<ImagingResultInfo>>("GetImagingResults");

        public Task<ObservableCollection<ImagingResultInfo>> GetPDCImagingResults() => GetAsync<ObservableCollection<ImagingResultInfo>>("GetPDCImagingResults");

        #endregion

        #region notifications and promotions

        public Task<List<Models.Notification>> GetUserNotifications() => GetAsync<List<Models.Notification>>("GetUserNotifications");

        /// <summary>
        /// Takes no arguments; the null body goes out as {}.
        /// </summary>
        public Task<bool> ReadAllNotification() => PostAsync<bool>("ReadAllNotification", null);

        /// <summary>
        /// The single id goes in the JSON body, not the query string.
        /// </summary>
        public Task<bool> MarkReadNotification(int notificationId) => PostAsync<bool>("MarkReadNotification", new { notificationId });

        public Task<bool> DeleteNotification(int notificationId) => PostAsync<bool>("DeleteNotification", new { notificationId });

        public Task<List<PromotionBanner>> GetPromos() => GetAsync<List<PromotionBanner>>("GetPromos");

        #endregion
    }
}
