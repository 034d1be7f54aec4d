// Stands in for the phone head's start-up (MainActivity / AppDelegate): installs the headless
// platform, registers the head's services, starts the backend stand-in in this process unless a
// backend address is given, points the app's addresses at it and starts the App.
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using ZenteTo.Services;

namespace ZenteTo.Host
{
    public static class AppStart
    {
        /// <summary>The backend started in this process, if any.</summary>
        public static WebApplication Server { get; private set; }

        /// <summary>The data folder: ZENTETO_DATA, else a folder under the system temp folder.</summary>
        public static string DataFolder()
        {
            var folder = Environment.GetEnvironmentVariable("ZENTETO_DATA");
            return Path.GetFullPath(string.IsNullOrEmpty(folder) ? Path.Combine(Path.GetTempPath(), "ZenteTo") : folder);
        }

        /// <summary>
        /// The backend's API address: ZENTETO_BACKEND if set, else the backend stand-in started here
        /// on 127.0.0.1 with its data in dataFolder/server.
        /// </summary>
        public static string StartBackend(string dataFolder)
        {
            var backend = Environment.GetEnvironmentVariable("ZENTETO_BACKEND");
            if (!string.IsNullOrEmpty(backend))
            {
                backend = backend.TrimEnd('/');
                return backend.EndsWith(global::Server.ServerHost.ApiPath) ? backend : backend + global::Server.ServerHost.ApiPath;
            }
            Server = global::Server.ServerHost.Start(Path.Combine(dataFolder, "server"));
            return global::Server.ServerHost.ApiAddress(Server);
        }

        /// <summary>Installs the phone (once) with its device storage in dataFolder/device.</summary>
        public static Phone InstallPhone(string dataFolder)
        {
            var device = Path.Combine(dataFolder, "device");
            Xamarin.Essentials.FileSystem.AppDataDirectory = device;
            var phone = Phone.Install(Path.Combine(device, "isolated"));
            DependencyService.RegisterSingleton<IStatusBarStyleManager>(new StatusBarStyleManager());
            DependencyService.RegisterSingleton<IDownloader>(new Downloader());
            DependencyService.RegisterSingleton<ILocSettings>(new LocSettings());
            phone.Screen.Popups = () => PopupNavigation.Instance.PopupStack;
            phone.Screen.Describer = (element, name) => element is Xamarin.Forms.GoogleMaps.Map map
                ? "Map" + (name != null ? " " + name : "") + ": pins " + string.Join(", ", map.Pins.Select(p => p.Label + " @" + p.Position.Latitude + "," + p.Position.Longitude))
                    + (map.Polylines.Count > 0 ? "; " + map.Polylines.Count + " route line(s)" : "")
                : null;
            phone.Commands.PopupBack = () =>
            {
                var stack = PopupNavigation.Instance.PopupStack;
                if (stack.Count == 0)
                    return false;
                if (!stack[stack.Count - 1].SendBackButtonPressed())
                    PopupNavigation.Instance.PopAsync();
                return true;
            };
            return phone;
        }

        /// <summary>Points the app at the backend (its API, maps and partner portal addresses).</summary>
        public static void PointAt(string apiAddress)
        {
            var root = apiAddress.EndsWith(global::Server.ServerHost.ApiPath) ? apiAddress.Substring(0, apiAddress.Length - global::Server.ServerHost.ApiPath.Length) : apiAddress;
            App.baseUrl = apiAddress;
            App.pdcUrl = root;
            GoogleMapsApiService.BaseUrl = root + "/maps";
            MapBoxApiServices.BaseUrl = root + "/mapbox/directions";
        }

        /// <summary>Creates the App, starts it and waits until its first screen settles.</summary>
        public static App StartApp(Phone phone, string apiAddress, bool printFirstScreen = false)
        {
            PointAt(apiAddress);
            var app = (App)phone.Start(() =>
            {
                var created = new App();
                // The constructor's config look-up only ever adopts an address that answers; the
                // address given here stays the one in use.
                PointAt(apiAddress);
                return created;
            }, printFirstScreen);
            // As the phone head's back key does: DoBack says 0 (let the pages pop), 1 (handled) or 2
            // (nothing to go back to: the app goes to the background).
            phone.Commands.AppBack = () =>
            {
                int result = app.DoBack();
                if (result == 2)
                    Console.WriteLine("[back leaves the app: it goes to the background]");
                return result != 0;
            };
            return app;
        }
    }
}
