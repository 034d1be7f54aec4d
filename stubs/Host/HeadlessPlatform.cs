// Stands in for the phone's Xamarin.Forms platform (what Forms.Init installs on a device): the
// platform services, device info, the animation ticker and the system styles, with no drawing.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZenteTo.Host
{
    public sealed class HeadlessPlatform : IPlatformServices
    {
        static readonly HttpClient Http = new HttpClient();
        readonly string _storeFolder;

        public UiThread Ui { get; }

        /// <summary>How much faster than real time animations run (1 = as on a phone).</summary>
        public static double AnimationSpeed { get; set; } = 1;

        public string RuntimePlatform { get; set; } = Device.Android;

        HeadlessPlatform(UiThread ui, string storeFolder)
        {
            Ui = ui;
            _storeFolder = storeFolder;
        }

        /// <summary>Installs the platform: Device.PlatformServices, Device.Info, system resources.</summary>
        public static HeadlessPlatform Install(string storeFolder)
        {
            var ui = new UiThread();
            var platform = new HeadlessPlatform(ui, storeFolder);
            Device.PlatformServices = platform;
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            ui.Busy = () => HeadlessTicker.Running;
            return platform;
        }

        public bool IsInvokeRequired => !Ui.IsCurrent;

        /// <summary>
        /// This is always Light here, where a phone reports the system's light or dark setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Ui.Post(action);

        public Ticker CreateTicker() => new HeadlessTicker(Ui);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Sizes are fixed and the same for every element type, where a phone's platform gives them
        /// from its own text sizes.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Header: return 24;
                case NamedSize.Title: return 22;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync();
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore(_storeFolder);

        /// <summary>
        /// Only the address is printed; a phone would open it in another app.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("[phone opens] " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => Ui.StartTimer(interval, callback);

        /// <summary>
        /// Only a line is printed and the app keeps running, unlike a phone, where the app closes.
        /// </summary>
        public void QuitApplication() => Console.WriteLine("[app quit]");

        /// <summary>A rough text size: no fonts are measured here.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Width is 8 per character, kept within 40 to 360, and height is always 40, so 10
            // characters give 80 by 40. No font is measured.
            string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? "";
            var size = new Size(Math.Min(Math.Max(40, text.Length * 8), 360), 40);
            return new SizeRequest(size, size);
        }

        sealed class PhoneInfo : DeviceInfo
        {
            /// <summary>
            /// These are fixed values for one phone size, whatever machine this runs on.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        sealed class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                var dictionary = new ResourceDictionary();
                foreach (var key in new[] { Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.BodyStyleKey,
                    Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
                    dictionary[key] = new Style(typeof(Label));
                return dictionary;
            }
        }

        sealed class FolderStore : IIsolatedStorageFile
        {
            readonly string _root;
            public FolderStore(string root) { _root = root; Directory.CreateDirectory(root); }
            string P(string path) => Path.Combine(_root, path);
            public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(P(path)); return Task.CompletedTask; }
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(P(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(P(path), mode, access));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(P(path), mode, access, share));
        }
    }

    /// <summary>The animation clock: ticks about 60 times a second on the UI thread while animations run.</summary>
    sealed class HeadlessTicker : Ticker
    {
        static int _running;
        readonly UiThread _ui;
        Timer _timer;
        long _last;

        public HeadlessTicker(UiThread ui) { _ui = ui; }

        public static bool Running => Volatile.Read(ref _running) > 0;

        protected override void EnableTimer()
        {
            Interlocked.Increment(ref _running);
            _last = Environment.TickCount64;
            _timer = new Timer(_ => _ui.Post(Tick), null, 16, 16);
        }

        void Tick()
        {
            if (_timer == null)
                return;
            long now = Environment.TickCount64;
            long step = (long)((now - _last) * HeadlessPlatform.AnimationSpeed);
            _last = now;
            SendSignals((int)Math.Min(step, int.MaxValue));
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
            Interlocked.Decrement(ref _running);
        }
    }
}
