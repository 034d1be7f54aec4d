/*
 * Centres a Google map on the device's position, takes the first active professional from the API
 * service and draws a MapBox driving route to them, with pins at the route's middle and end.
 * setData runs once from the constructor and sets the shared active field. UpdateRouteWithMapBox
 * and UpdateRouteWithGoogle redraw the line later from that field, so they return false until
 * setData has found someone. The MapBox update also carries distanceUpdate, waypoint and
 * currentAngle from one call to the next. Bearing helpers give directions in radians or degrees,
 * and NavigateToActiveHcp hands the trip to the device's maps app.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using ZenteTo.Helper;
using ZenteTo.Models;
using ZenteTo.Services;
using ZenteTo.Helpers;

namespace ZenteTo.Views.Test
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapTest : ContentPage
    {
        /// <summary>
        /// Each page instance creates its own service clients, and setData and both update methods
        /// reuse them for every request.
        /// </summary>
        ApiServices _apiServices = new ApiServices();
        GoogleMapsApiService googleMapsApi = new GoogleMapsApiService();
        MapBoxApiServices mapBoxApiServices = new MapBoxApiServices();
        /// <summary>
        /// The professional every route leads to. setData sets it once to the first entry of
        /// getActiveHcps and leaves it null when that list is null or empty.
        /// </summary>
        ActiveHcp active;
        /// <summary>
        /// Straight-line distance in km at the last successful MapBox redraw. It stays 0 until the
        /// first draw, which turns off the 30 m skip in UpdateRouteWithMapBox.
        /// </summary>
        double distanceUpdate;
        /// <summary>
        /// The waypoint pin of the last MapBox redraw, replaced by the next one.
        /// </summary>
        Pin waypoint;
    
        /// <summary>
        /// Running sum of rhumb-line bearings in degrees. getCurrentAngle wraps it back below 360.
        /// </summary>
        double currentAngle = 0;

        public MapTest()
        {
            InitializeComponent();
            // setData is async void, so the constructor returns before the location, API call and
            // route are done; until then active is null and the update methods return false.
            setData();
        }

        public async void setData()
        {
            double Course = 0;
            var location = await Geolocation.GetLastKnownLocationAsync();
            if (location?.Course != null)
                Course = (double)location.Course;

           
            // A cached fix often has no course, so one fresh high-accuracy fix is tried just for
            // the heading. With no cached fix at all, the fresh one also gives the position.
            if (location?.Course == null)
            {
                var locationRequest = new GeolocationRequest(GeolocationAccuracy.Best);
                var locationNext = await Geolocation.GetLocationAsync(locationRequest);
                if (locationNext?.Course != null)
                    Course = (double)locationNext.Course;
                location = location ?? locationNext;
            }


            if (location != null)
            {
                // The camera starts at zoom 16 with tilt 0, using the heading as bearing so the
                // map faces the direction of travel. With no heading the bearing stays 0, which is
                // north up.
                map.InitialCameraUpdate = Xamarin.Forms.GoogleMaps.CameraUpdateFactory.NewCameraPosition(
new Xamarin.Forms.GoogleMaps.CameraPosition(new Xamarin.Forms.GoogleMaps.Position(location.Latitude,location.Longitude), 16, Course, 0));
            }

            var activeList = await getActiveHcps();
            if (activeList != null && activeList.Count > 0)
            {
                // Only the first professional in the list is used.
                active = activeList[0];
            }

            // This fixed-position pin is added before the early returns, so it shows even when no
            // route is drawn. Android loads the image from the bundle; other platforms render a 25
            // by 25 Image view.
            var doc = new Xamarin.Forms.GoogleMaps.Pin
            {
                Type = Xamarin.Forms.GoogleMaps.PinType.Place,
                Icon = Device.RuntimePlatform == Device.Android ? Xamarin.Forms.GoogleMaps.BitmapDescriptorFactory.FromBundle("doc_marker.png") : Xamarin.Forms.GoogleMaps.BitmapDescriptorFactory.FromView(new Image { Source = "doc_marker.png", WidthRequest = 25, HeightRequest = 25 }),
                Label = "",
                Position = new Xamarin.Forms.GoogleMaps.Position(8.990379, 38.786809),
                ZIndex = 5,
            };
            map.Pins.Add(doc);
            map.UiSettings.MyLocationButtonEnabled = true;
            map.UiSettings.RotateGesturesEnabled = true;

            // The route needs both ends: no position or no active professional leaves the map as it is.
            if (location == null || active == null)
                return;
            // Straight-line distance in km, used here only to size the final view.
            var distance = new Coordinates(location.Latitude, location.Longitude).DistanceTo(new Coordinates(active.Latitude , active.Longitude), UnitOfLength.Kilometers);
            var polyline = new Polyline { StrokeColor = Color.Green, StrokeWidth = 5 };
            // Coordinates go to the service as strings, and Item1 of the returned tuple holds the
            // route positions.
            var direction = await mapBoxApiServices.GetDirections(location.Latitude.ToString() , location.Longitude.ToString(), active.Latitude.ToString(), active.Longitude.ToString());
            if (direction.Item1 == null || direction.Item1.Count == 0)
                return;
            foreach (var position in direction.Item1)
            {
                polyline.Positions.Add(position);
            }

           


            map.Polylines.Add(polyline);
            // middleIndex picks the point just before the route's middle. 5 points give 5/2 - 1 =
            // 1 and 2 points give 0; a single point keeps 0. Both the midpoint pin and the final
            // view use it.
            int middleIndex = 0;
            int count = polyline.Positions.Count();
            if(count > 1)
            {
                middleIndex = (polyline.Positions.Count()) / 2 - 1;

            }
            var middleMarker = new Pin
            {
                Type = PinType.Place,
                Label = "",
                Position = polyline.Positions[middleIndex],
                ZIndex = 5,
            };
            // The destination pin sits on the route's last point, not on active's coordinates, so
            // it marks where the returned route actually ends.
            var destinationMarker = new Xamarin.Forms.GoogleMaps.Pin
            {
                Type = Xamarin.Forms.GoogleMaps.PinType.Place,
                Label = "",
                Position = new Xamarin.Forms.GoogleMaps.Position(polyline.Positions[count-1].Latitude, polyline.Positions[count - 1].Longitude),
                ZIndex = 5,
                Icon = Device.RuntimePlatform == Device.Android ? Xamarin.Forms.GoogleMaps.BitmapDescriptorFactory.FromBundle("person.png") : Xamarin.Forms.GoogleMaps.BitmapDescriptorFactory.FromView(new Image { Source = "doc_marker.png", WidthRequest = 25, HeightRequest = 25 }),
            };
            map.Pins.Add(destinationMarker);
            map.Pins.Add(middleMarker);


            // The distance becomes the view radius. Under 150 m it is raised to 0.15 km; otherwise
            // it is divided by 1.5, so 3 km gives a 2 km radius around the midpoint.
            if (distance < 0.15)
            {
                distance = 0.15;
            }
            else
            {
                distance = (distance) / 1.5 ;
          
            }

            map.MoveToRegion(
                        MapSpan.FromCenterAndRadius(
                            new Position(polyline.Positions[middleIndex].Latitude, polyline.Positions[middleIndex].Longitude), Distance.FromKilometers(distance)), true);
        }
            
        /// <summary>
        /// Great-circle initial bearing from pt1 to pt2, returned in radians in [0, 2π) rather than
        /// in degrees. Here y holds the cosine term and x the atan2 result. For example, (0,0) to
        /// (0,1) gives a positive sine term and y = 0, so atan2 yields π/2, due east.
        /// </summary>
        public static double Bearing(Xamarin.Essentials.Location pt1, Xamarin.Essentials.Location pt2)
        {
            var y = Math.Cos(DegreesToRadians(pt1.Latitude)) * Math.Sin(DegreesToRadians(pt2.Latitude)) - Math.Sin(DegreesToRadians(pt1.Latitude)) * Math.Cos(DegreesToRadians(pt2.Latitude)) * Math.Cos(DegreesToRadians(pt2.Longitude - pt1.Longitude));
            var x = Math.Atan2(
                Math.Sin(DegreesToRadians(pt2.Longitude - pt1.Longitude)) * Math.Cos(DegreesToRadians(pt2.Latitude)),
                y);

            return ((x + 2 * Math.PI) % (2 * Math.PI));
        }

        /// <summary>
        /// The atan2 angle is turned into degrees with a truncated pi, and 360 is added when the
        /// result is 0 or less, so due north comes back as 360 rather than 0.
        /// </summary>
        private double getAngleByGps(double lat1, double lng1, double lat2, double lng2)
        {

            double pi = 3.1415926;
            double x = Math.Sin(lng2 - lng1) * Math.Cos(lat2);
            double y = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(lng2 - lng1);
            double bearing = Math.Atan2(x, y) * 180.0 / pi;
            return (bearing <= 0) ? bearing + 360 : bearing;
        }

        /// <summary>
        /// Rhumb-line (constant heading) bearing in degrees in [0, 360). dPhi is the difference of
        /// Mercator-projected latitudes, ln(tan(φ/2 + π/4)).
        /// </summary>
        private static double DegreeBearing(double lat1, double lon1, double lat2, double lon2)
        {
            var dLon = ToRad(lon2 - lon1);
            var dPhi = Math.Log(Math.Tan(ToRad(lat2) / 2 + Math.PI / 4) / Math.Tan(ToRad(lat1) / 2 + Math.PI / 4));
            // A longitude gap over 180° is taken the short way across the antimeridian. From 179°
            // to -179°, dLon is -358° in radians, which becomes 2π + dLon, or +2°, so the bearing
            // points east.
            if (Math.Abs(dLon) > Math.PI)
            {
                dLon = dLon > 0 ? -(2 * Math.PI - dLon) : (2 * Math.PI + dLon);
            }
            return ToBearing(Math.Atan2(dLon, dPhi));
        }

        public static double ToRad(double degrees)
        {
            return degrees * (Math.PI / 180);
        }

        public static double ToDegrees(double radians)
        {
            return radians * 180 / Math.PI;
        }

        /// <summary>
        /// atan2 gives -180 to 180 degrees. Adding 360 before the modulo maps -90 to 270, while 90
        /// stays 90.
        /// </summary>
        public static double ToBearing(double radians)
        {
            // convert radians to degrees (as bearing: 0...360)
            return (ToDegrees(radians) + 360) % 360;
        }

        public static double DegreesToRadians(double angle)
        {
            return ((angle * Math.PI) / 180.0);
        }

        /// <summary>
        /// Same great-circle formula as Bearing but returning degrees. 57.29577951308232 is 180/π,
        /// and adding 360 before the modulo moves negative atan2 results into [0, 360).
        /// </summary>
        private double bearingBetweenLocations(double latitude1, double lng1, double latitude2, double lng2)
        {
            double Pi = 3.14159;
            double lat1 = latitude1 * Pi / 180;
            double long1 = lng1 * Pi / 180;
            double lat2 = latitude2 * Pi / 180;
            double long2 = lng2 * Pi / 180;
            double dLon = long2 - long1;

            double y = Math.Sin(dLon) * Math.Cos(lat2);
            double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon);

            double radiansBearing = Math.Atan2(y, x);


            radiansBearing = 57.29577951308232 * radiansBearing;

                    
           

            radiansBearing = (radiansBearing + 360) % 360;

    return radiansBearing;
}

        /// <summary>
        /// Only values above 360 are wrapped, so 450 gives 90. Exactly 360 and negative values come
        /// back unchanged, and the caller keeps the unwrapped sum in currentAngle.
        /// </summary>
        public double getCurrentAngle(double value)
        {
            if (value > 360)
            {
                return value % 360;
            }
            return value;
        }


        /// <summary>
        /// Returns false when within 80 m of the target or when no route comes back, clearing the
        /// line in both cases, and when there is no position or no active professional. Returns
        /// true when a route is shown or still current.
        /// </summary>
        public async Task<bool> UpdateRouteWithMapBox()
        {
            // Unlike setData, this accepts a cached fix even when it has no course; a fresh fix is
            // requested only when no cached one exists.
            var location = await Geolocation.GetLastKnownLocationAsync();
            if (location == null)
            {
                var request = new GeolocationRequest(GeolocationAccuracy.Best);
                location = await Geolocation.GetLocationAsync(request);
            }
            if (location == null || active == null)
                return false;
            var distance = new Coordinates(location.Latitude, location.Longitude).DistanceTo(new Coordinates(active.Latitude, active.Longitude), UnitOfLength.Kilometers);
            if (distance < 0.08)
            {
                map.Polylines.Clear();
                return false;
            }
        
            // Skips the request while the distance has moved less than 0.03 km since the last
            // drawn route. For example, last 1.20 km and now 1.18 km differ by 0.02, so the
            // current line stays and true is returned.
            if (distanceUpdate != 0  && Math.Abs(distance - distanceUpdate) < 0.03)
            {
                return true;
            }

            var polyline = new Polyline { StrokeColor = Color.Green, StrokeWidth = 5 };
            var direction = await mapBoxApiServices.GetDirections(location.Latitude.ToString(), location.Longitude.ToString(), active.Latitude.ToString(), active.Longitude.ToString());

            if (direction.Item1 != null && direction.Item1.Count > 0 )
            {
                foreach (var position in direction.Item1)
                {
                    polyline.Positions.Add(position);
                }


                // Clearing before adding keeps a single route line on the map.
                map.Polylines.Clear();
                map.Polylines.Add(polyline);
                // The waypoint pin goes on the route's second point, the next point after the
                // start.
                var pin = new Xamarin.Forms.GoogleMaps.Pin
                {
                    Type = Xamarin.Forms.GoogleMaps.PinType.Place,
                    Position = polyline.Positions[1],
                    ZIndex = 5,
                    Label = "",

                };
                // Removing the previous waypoint before adding the new one keeps one waypoint pin
                // on the map. On the first redraw, waypoint is still null.
                map.Pins.Remove(waypoint);
                map.Pins.Add(pin);
                waypoint = pin;
                Xamarin.Essentials.Location waypointLocation = new Xamarin.Essentials.Location();
                waypointLocation.Latitude = polyline.Positions[1].Latitude;
                waypointLocation.Longitude = polyline.Positions[1].Longitude;

                var gpsAngle = getAngleByGps(location.Latitude, location.Longitude, polyline.Positions[1].Latitude, polyline.Positions[1].Longitude);

                var rhumbBearing = DegreeBearing(location.Latitude, location.Longitude, polyline.Positions[1].Latitude, polyline.Positions[1].Longitude);
                // This great-circle bearing toward the second route point is the one that drives
                // the map rotation below.
                var greatCircleBearing = bearingBetweenLocations(location.Latitude, location.Longitude, polyline.Positions[1].Latitude, polyline.Positions[1].Longitude);

                currentAngle = currentAngle + rhumbBearing;
                var wrappedAngle = getCurrentAngle(currentAngle);
                // The camera flies to the route's first point at zoom 18, bearing 0 and tilt 65
                // over one second, and the await holds the rest of the method until the animation
                // call completes.
                await map.AnimateCamera(CameraUpdateFactory.NewCameraPosition(new CameraPosition(new Position(polyline.Positions[0].Latitude, polyline.Positions[0].Longitude), 18, 0, 65)), TimeSpan.FromSeconds(1));
                // Rotation is set to the bearing minus 90 degrees, so a bearing of 120 gives 30.
                map.Rotation = greatCircleBearing -90;
                // This is recorded only after a successful draw. An empty response, or a clear
                // within 80 m, leaves the value from the last good route.
                distanceUpdate = distance;
                return true;
            }
            // When no route comes back, the old line is removed rather than left showing.
            map.Polylines.Clear();
            return false;
        }


        /// <summary>
        /// Uses the same location and 80 m checks as the MapBox version but has no 30 m skip, so
        /// every call that passes the checks requests directions. It changes no pins and no
        /// rotation.
        /// </summary>
        public async Task<bool> UpdateRouteWithGoogle()
        {
            var location = await Geolocation.GetLastKnownLocationAsync();
            if(location == null)
            {
                var request = new GeolocationRequest(GeolocationAccuracy.Best);
                location = await Geolocation.GetLocationAsync(request);
            }
            if (location == null || active == null)
                return false;
           
            var distance = new Coordinates(location.Latitude, location.Longitude).DistanceTo(new Coordinates(active.Latitude, active.Longitude), UnitOfLength.Kilometers);

            if (distance < 0.08)
            {
                map.Polylines.Clear();
                return false;
            }


            var polyline = new Polyline { StrokeColor = Color.Green, StrokeWidth = 5 };
            var direction = await googleMapsApi.GetDirections( location.Latitude.ToString(), location.Longitude.ToString(), active.Latitude.ToString(), active.Longitude.ToString());
            if (direction.Routes != null && direction.Routes.Count > 0)
            { 
                // Only the first route's overview polyline is used. It is an encoded string that
                // PolylineHelper.Decode turns into positions.
                var points  = direction.Routes.First().OverviewPolyline.Points;
                var line = PolylineHelper.Decode(points).ToList();
                foreach (var position in line)
                {
                    polyline.Positions.Add(position);
                }


                map.Polylines.Clear();
                map.Polylines.Add(polyline);


                // The view is centred on the route's start with the straight-line distance as its
                // radius, so the circle reaches the target.
                map.MoveToRegion(
                MapSpan.FromCenterAndRadius(
                    new Position(polyline.Positions[0].Latitude, polyline.Positions[0].Longitude), Distance.FromKilometers(distance)));
                return true;
            }
            map.Polylines.Clear();
            return false;
        }

        /// <summary>
        /// setData takes the first element of whatever list this returns.
        /// </summary>
        public async Task<List<ActiveHcp>> getActiveHcps()
        {
            return await _apiServices.GetActiveHcps();
        }


        /// <summary>
        /// StartRouting and StartNavigation are event handlers, hence async void. Both await the
        /// same hand-off, and NavigateToActiveHcp catches its own errors.
        /// </summary>
        async void StartRouting(object sender, EventArgs e)
        {
            await NavigateToActiveHcp();
        }
        /// <summary>
        /// Hands off to the device's maps app in driving mode, aimed at the selected professional.
        /// Without one, or when the maps app can't be opened, the user is told.
        /// </summary>
        public async Task NavigateToActiveHcp()
        {
            try
            {
                // active is read inside the try, so a null active throws there and ends in the
                // same alert.
                var location = new Xamarin.Essentials.Location(active.Latitude, active.Longitude);
                var options = new MapLaunchOptions { NavigationMode = NavigationMode.Driving };
                await Xamarin.Essentials.Map.OpenAsync(location, options);
            }
            catch (Exception)
            {
                await DisplayAlert("", "Unable to open the directions in your maps app.", "Ok");
            }
        }

        async void StartNavigation(object sender, EventArgs e)
        {
            await NavigateToActiveHcp();

        }



    }
}
