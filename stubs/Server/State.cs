// Stands in for the app's backend: its database. All data lives in lists of the app's own model types
// (or small server records where a model lacks a server-side field), read at start from
// <dataDir>/state.json, else from seed.json next to the program, and written back after each change.
// Each area of the API adds its own lists in its own file as another part of this class; the JSON keys
// of seed.json and state.json are the property names.
using Newtonsoft.Json;
using ZenteTo.Models;

namespace Server
{
    public partial class State
    {
        // Accounts with their password hashes, phone confirmation and patient link.
        public List<UserAccount> Users { get; set; } = new List<UserAccount>();
        public List<Patient> Patients { get; set; } = new List<Patient>();
        public List<AdditionalContact> AdditionalContacts { get; set; } = new List<AdditionalContact>();
        // Live SMS codes, one per phone and purpose.
        public List<SmsCode> Codes { get; set; } = new List<SmsCode>();
        public AppVersion AppVersion { get; set; }
        // Signing key of the tokens (base64), made on first start.
        public string JwtKey { get; set; }

        [JsonIgnore] public string DataDir { get; private set; }
        [JsonIgnore] public readonly object Gate = new object();
        [JsonIgnore] public Sms Sms { get; private set; }
        [JsonIgnore] public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromDays(1);
        [JsonIgnore] public TimeSpan CodeLifetime { get; set; } = TimeSpan.FromMinutes(5);
        // Phones that passed RegistrationCheck and wait for their code.
        [JsonIgnore] public HashSet<string> PendingRegistrations { get; } = new HashSet<string>();

        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static State Load(string dataDir)
        {
            Directory.CreateDirectory(dataDir);
            var file = Path.Combine(dataDir, "state.json");
            if (!File.Exists(file))
                file = Path.Combine(AppContext.BaseDirectory, "seed.json");
            var state = File.Exists(file)
                ? JsonConvert.DeserializeObject<State>(File.ReadAllText(file), Settings)
                : new State();
            state.DataDir = dataDir;
            state.Sms = new Sms(dataDir);
            if (state.JwtKey == null)
                state.JwtKey = Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(64));
            foreach (var u in state.Users.Where(u => u.Password != null))
            {
                Auth.SetPassword(u, u.Password);
                u.Password = null;
            }
            return state;
        }

        public void Save()
        {
            var file = Path.Combine(DataDir, "state.json");
            var tmp = file + ".tmp";
            File.WriteAllText(tmp, JsonConvert.SerializeObject(this, Settings));
            File.Move(tmp, file, true);
        }

        // Runs a read under the lock.
        public T Read<T>(Func<T> read)
        {
            lock (Gate)
                return read();
        }

        // Runs a change under the lock and saves the state afterwards.
        public T Change<T>(Func<T> change)
        {
            lock (Gate)
            {
                var result = change();
                Save();
                return result;
            }
        }

        public UserAccount UserById(string id) => Users.FirstOrDefault(u => u.User.Id == id);

        public UserAccount UserByPatientId(int patientId) => Users.FirstOrDefault(u => u.PatientId == patientId);

        public Patient PatientOf(UserAccount account) =>
            account == null ? null : Patients.FirstOrDefault(p => p.PatientId == account.PatientId);
    }

    // An account: the app's user record plus what only the server keeps.
    public class UserAccount
    {
        public ApplicationUser User { get; set; }
        public int PatientId { get; set; }
        public bool PhoneConfirmed { get; set; }
        public string PasswordSalt { get; set; }
        public string PasswordHash { get; set; }
        // Only in seed.json: a plain password, hashed at load.
        public string Password { get; set; }
    }

    // A 4-digit code sent by SMS; Purpose is "register", "phone" or "reset".
    public class SmsCode
    {
        public string Phone { get; set; }
        public string Purpose { get; set; }
        public string Code { get; set; }
        public DateTime Expires { get; set; }
    }
}
