// Stands in for the Xamarin.Essentials launchers the app calls (PhoneDialer, Browser, Map) and
// MediaPicker, on a machine without a phone: a launcher prints one line saying what the phone
// would open; the photo picker returns the file named by ZENTETO_PHOTO, or null (cancelled) when
// none is set.
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            Console.WriteLine("[dialer] " + number);
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            return OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
        }

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine("[browser] " + new Uri(uri).AbsoluteUri);
            return Task.CompletedTask;
        }
    }

    public enum NavigationMode
    {
        None,
        Default,
        Bicycling,
        Driving,
        Transit,
        Walking
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "[map] {0},{1} {2}",
                location.Latitude, location.Longitude, options.NavigationMode.ToString().ToLowerInvariant()));
            return Task.CompletedTask;
        }
    }

    public class MediaPickerOptions
    {
        public string Title { get; set; }
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public string FullPath { get; }
        public string FileName { get; }

        public Task<Stream> OpenReadAsync()
        {
            return Task.FromResult<Stream>(File.OpenRead(FullPath));
        }
    }

    public static class MediaPicker
    {
        public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null)
        {
            var photo = Environment.GetEnvironmentVariable("ZENTETO_PHOTO");
            return Task.FromResult(string.IsNullOrEmpty(photo) ? null : new FileResult(photo));
        }
    }
}
