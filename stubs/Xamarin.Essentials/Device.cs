// Stands in for the Xamarin.Essentials device APIs the app calls, on a machine without a phone:
// the network is always reachable, the position comes from ZENTETO_GPS ("lat,lng"), location
// permission is granted, the app version comes from ZENTETO_APP_VERSION, and the exceptions a
// phone raises when a feature is missing, off or not permitted.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message = null) : base(message)
        {
        }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message = null) : base(message)
        {
        }
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message = null) : base(message)
        {
        }
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        // The machine's network does not come and go, so the access never changes.
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add { }
            remove { }
        }
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public static class Permissions
    {
        public abstract class BasePermission
        {
        }

        public class LocationWhenInUse : BasePermission
        {
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return Task.FromResult(PermissionStatus.Granted);
        }

        /// <summary>
        /// Returns Granted without asking the user, unlike Xamarin.Essentials, which shows the
        /// system prompt on a phone and can answer Denied.
        /// </summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return Task.FromResult(PermissionStatus.Granted);
        }
    }

    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Course { get; set; }
    }

    public enum GeolocationAccuracy
    {
        Default,
        Lowest,
        Low,
        Medium,
        High,
        Best
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
            DesiredAccuracy = accuracy;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public static class Geolocation
    {
        // Addis Ababa, where the service runs, when no position is set.
        const string DefaultPosition = "9.0108,38.7613";

        /// <summary>
        /// Always gives a position here, unlike Xamarin.Essentials, where this returns null when
        /// the device has no cached location.
        /// </summary>
        public static Task<Location> GetLastKnownLocationAsync()
        {
            return Task.FromResult(CurrentLocation());
        }

        /// <summary>
        /// The requested accuracy is ignored here, unlike Xamarin.Essentials, which uses it to
        /// choose how precise a fix to get.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            return Task.FromResult(CurrentLocation());
        }

        static Location CurrentLocation()
        {
            var setting = Environment.GetEnvironmentVariable("ZENTETO_GPS");
            var parts = (string.IsNullOrWhiteSpace(setting) ? DefaultPosition : setting).Split(',');
            return new Location(double.Parse(parts[0].Trim(), CultureInfo.InvariantCulture),
                double.Parse(parts[1].Trim(), CultureInfo.InvariantCulture));
        }
    }

    public static class AppInfo
    {
        public static string VersionString
        {
            get
            {
                var version = Environment.GetEnvironmentVariable("ZENTETO_APP_VERSION");
                return string.IsNullOrEmpty(version) ? "1.0" : version;
            }
        }
    }
}
