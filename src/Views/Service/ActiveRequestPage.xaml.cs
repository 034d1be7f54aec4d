/*
 * Shows an accepted care request by filling the page's labels from the request and drawing the
 * route between the patient and the health care provider on a Google map. The constructor stores
 * the request and starts setMarker without awaiting it, so the route, pins and arrival time appear
 * after the page is built. setMarker gets route points and a minutes value from MapBoxApiServices,
 * draws them as a green polyline, pins both ends and zooms to the route's middle point. Buttons
 * let the patient dial the provider or leave the page.
 */
using ZenteTo.Models;
using ZenteTo.Helper;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using System.Threading.Tasks;
using ZenteTo.Services;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Service
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActiveRequestPage : ContentPage
    {
        /// <summary>
        /// Set once in the constructor and read later by setMarker and btnCall.
        /// </summary>
        private PatientRequestInformation requestInformation;
        private GoogleMapsApiService googleMapsApi = new GoogleMapsApiService();
        private MapBoxApiServices mapBoxApiServices = new MapBoxApiServices();
        public ActiveRequestPage(PatientRequestInformation selectedRequest)
        {
            InitializeComponent();
            requestInformation = selectedRequest;
            
            FullName.Text = selectedRequest.HcpFullName;
            Profession.Text = selectedRequest.MedicalServiceName;
            PhoneNumber.Text = selectedRequest.HcpPhoneNumber;
            Qualifications.Text = selectedRequest.Qualifications;
            Photo.Source = selectedRequest.PhotoPath;
            // setMarker is async void, so it runs only until its first await here and the rest
            // finishes after the constructor has returned.
            setMarker();
        }

        public async void setMarker()
        {
            // Centres the map on the patient at zoom 16 so something sensible shows before the
            // route arrives.
            map.InitialCameraUpdate = CameraUpdateFactory.NewCameraPosition(
                    new CameraPosition(new Position(requestInformation.PatientLatitude, requestInformation.PatientLongitude), 16.0));
            var userLocation = new Coordinates(requestInformation.PatientLatitude, requestInformation.PatientLongitude);
            var destination = new Coordinates(requestInformation.HcpLatitude, requestInformation.HcpLongitude); // destination location
            // Straight-line distance in kilometres, later reused as the zoom radius.
            var distance = userLocation.DistanceTo(destination, UnitOfLength.Kilometers);

            var line = new Polyline
            {
                StrokeColor = Color.Green,
                StrokeWidth = 4f
            };
            // get directions from the api and set them to the map via Polyline
            var directionsData = await mapBoxApiServices.GetDirections(requestInformation.PatientLatitude.ToString(), requestInformation.PatientLongitude.ToString(), requestInformation.HcpLatitude.ToString(), requestInformation.HcpLongitude.ToString());
            // Check if there are any points received
            var points = directionsData.Item1;
            // The label is set before the points are checked, so an arrival time is shown even
            // when no route came back.
            var arrivalTime = directionsData.Item2.ToString();
            ArrivalTime.Text = "Arriving in " + arrivalTime + " Minutes";
            if (points != null && points.Count > 0)
            {
                foreach (var position in points)
                {
                    line.Positions.Add(position);
                }

                // Add the line
                map.Polylines.Add(line);
                // Middle point for centring the camera: 10 points give 10 / 2 - 1 = 4, while 1, 2
                // or 3 points all give index 0.
                var countMiddlePointsIndex = 0; // for with 1 point position
                var countAllPolylinePositions = line.Positions.Count<Position>();
                if (countAllPolylinePositions > 1)
                {
                    countMiddlePointsIndex = (line.Positions.Count<Position>() / 2 )- 1; // for with 1 point position
                }

                // Generate map zoom area
                if (distance < 0.15)
                {
                    // Keeps a minimum radius so very close locations don't zoom in too far, e.g.
                    // 0.1 km becomes 0.15 km.
                    distance = 0.15;
                }
                else
                {
                    // Shrinks the radius to zoom tighter on longer routes, e.g. 5 km becomes 4 km.
                    distance = distance / 1.25;
                }

                // add Paramedic pin marker
                var hcpPin = new Pin()
                {
                    Icon = Device.RuntimePlatform == Device.Android ? BitmapDescriptorFactory.FromBundle("doc_marker.png") : BitmapDescriptorFactory.FromView(new Image() { Source = "doc_marker.png", WidthRequest = 25, HeightRequest = 25 }),
                    Type = PinType.Place,
                    Label = "",
                    Position=new Position(line.Positions[countAllPolylinePositions-1].Latitude, line.Positions[countAllPolylinePositions-1].Longitude),
                    ZIndex = 5
                };
                // The provider pin sits on the last route point, because the route is requested
                // with the patient's coordinates first; Android loads the icon from the bundle,
                // other platforms render a 25x25 Image view.
                map.Pins.Add(hcpPin);

                // Add User PIN location
                var patientPin = new Pin()
                {
                    Icon = Device.RuntimePlatform == Device.Android ? BitmapDescriptorFactory.FromBundle("person.png") : BitmapDescriptorFactory.FromView( new Image() {  Source="person.png", WidthRequest = 25, HeightRequest = 25 } ),
                    Type = PinType.Place,
                    Label = "",
                    Position = new Position(line.Positions[0].Latitude, line.Positions[0].Longitude),
                    ZIndex = 5
                };
                // The patient pin sits on the first route point.
                map.Pins.Add(patientPin);

                // zoomin in map
                map.MoveToRegion(MapSpan.FromCenterAndRadius(new Xamarin.Forms.GoogleMaps.Position(line.Positions[countMiddlePointsIndex].Latitude, line.Positions[countMiddlePointsIndex].Longitude), Distance.FromKilometers(distance)), true);
            }
            else {
                // The alert is shown on the app's main page rather than this page.
                await App.Current.MainPage.DisplayAlert(":(", "No route found for Health care provider. please wait until assigned Health care provider calls.", "Ok");
            }
           
        }
        /// <summary>
        /// Does nothing when there is no request or the provider has no phone number.
        /// </summary>
        private async void btnCall(object sender, EventArgs e)
        {
            if (requestInformation != null)
            {
                if (requestInformation.HcpPhoneNumber != null) {
                    await Call(requestInformation.HcpPhoneNumber);
                }
            }
        }

        /// <summary>
        /// Both dialer failures are caught and turned into an alert, so the caller never sees an
        /// exception.
        /// </summary>
        public async Task Call(string number)
        {
            try
            {
                // Opening the dialer may throw when the device has no phone support or for another
                // reason; either failure is reported to the patient.
                PhoneDialer.Open(number);
            }
            catch (FeatureNotSupportedException ex)
            {
                // Phone Dialer is not supported on this device.
                await DisplayAlert("", "Phone dialer not supported on your phone. copy the phone number and call manually please.", "Ok");
            }
            catch (Exception ex)
            {
                // Other error has occurred.
                await DisplayAlert("", "Unable to open the phone dialer. copy the phone number and call manually please.", "Ok");
            }
        }

        private async void btnBackToHome(object sender, EventArgs e)
        {
            
            // Returns to the first page of the navigation stack, dropping any pages in between.
            await Navigation.PopToRootAsync();
        }

        protected override async void OnAppearing()
        {
            // Sets the status bar to white each time the page appears, using a platform
            // implementation looked up through DependencyService.
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor(Xamarin.Forms.Color.White);
            base.OnAppearing();
        }
        async void BackButtonClicked(object sender, EventArgs e)
        {
            // Removes only this page, unlike btnBackToHome.
            await Navigation.PopAsync();
        }
    }
}
