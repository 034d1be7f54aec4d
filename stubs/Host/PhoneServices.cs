// Stands in for the platform services that the app's phone heads implement and register with
// DependencyService: the status bar colour, the file downloader and the location settings.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZenteTo.Helper;
using ZenteTo.Services;

namespace ZenteTo.Host
{
    /// <summary>A console has no status bar: the colour is only kept.</summary>
    public sealed class StatusBarStyleManager : IStatusBarStyleManager
    {
        public Color Color { get; private set; }

        public void SetStatusBarColor(Color color) => Color = color;
    }

    /// <summary>Downloads into a folder of the phone's data folder and reports whether the file was saved.</summary>
    public sealed class Downloader : IDownloader
    {
        static readonly HttpClient Http = new HttpClient();

        public event EventHandler<DownloadEventArgs> OnFileDownloaded;

        public void DownloadFile(string url, string folder, string fileName)
        {
            Task.Run(async () =>
            {
                bool saved = false;
                try
                {
                    var directory = Path.Combine(FileSystem.AppDataDirectory, folder);
                    Directory.CreateDirectory(directory);
                    var bytes = await Http.GetByteArrayAsync(url);
                    var path = Path.Combine(directory, fileName);
                    File.WriteAllBytes(path, bytes);
                    Console.WriteLine("[downloaded] " + path);
                    saved = true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[download failed] " + url + ": " + ex.Message);
                }
                Device.BeginInvokeOnMainThread(() => OnFileDownloaded?.Invoke(this, new DownloadEventArgs(saved)));
            });
        }
    }

    /// <summary>Location is on; opening the settings is only told.</summary>
    public sealed class LocSettings : ILocSettings
    {
        public bool isGpsAvailable() => true;

        public void OpenSettings() => Console.WriteLine("[phone opens] location settings");
    }
}
