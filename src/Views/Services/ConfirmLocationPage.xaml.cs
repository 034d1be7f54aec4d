/*
 * Shows a chosen search prediction on a map and lets the user confirm or adjust it before a
 * medical service request goes on. The constructor starts pinLocation without awaiting it. That
 * method fetches place details, drops a draggable pin and centres the map there. Until it
 * finishes, pin is null. LocationConfirmed then reads the pin's current position and the stored
 * user id, and opens RequestSuccessPage with arguments that depend on whether a dependant or a
 * family member was given.
 */
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System;
using ZenteTo.Models;
using ZenteTo.Services;

namespace ZenteTo.Views.Services
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmLocationPage : ContentPage
    {
        GooglePlaceAutoCompletePrediction selectedLocation;
        MedicalService medicalService;
        GoogleMapsApiService googleMapsApi = new GoogleMapsApiService();
        Pin pin;
        string dependantId;
        /// <summary>
        /// A value of -1 means no family member was given.
        /// </summary>
        int familyMemberId = -1;
        int numberOfVisit = -1;

        public ConfirmLocationPage(GooglePlaceAutoCompletePrediction _selectedLocation, MedicalService _medicalService, string _dependantId = null, int _familyMemberId = -1, int _numberOfVisit = -1)
        {
            InitializeComponent();
            selectedLocation = _selectedLocation;
            medicalService = _medicalService;
            dependantId = _dependantId;
            familyMemberId = _familyMemberId;
            numberOfVisit = _numberOfVisit;
            // The constructor returns before this lookup finishes.
            pinLocation();
        }

        private async void pinLocation()
        {
            GooglePlace placedetail = await googleMapsApi.GetPlaceDetails(selectedLocation.PlaceId);
            // If the details come back null, the map stays empty and pin stays null.
            if (placedetail != null)
            {
                // Android loads a bundled image, while other platforms draw a 25 by 25 Image view
                // as the icon.
                pin = new Pin
                {
                    Icon = Device.RuntimePlatform == Device.Android ? BitmapDescriptorFactory.FromBundle("person.png") : BitmapDescriptorFactory.FromView(new Image { Source = "doc_marker.png", WidthRequest = 25, HeightRequest = 25 }),
                    Type = PinType.SearchResult,
                    Label = "",
                    Position = new Position(placedetail.Latitude, placedetail.Longitude),
                    ZIndex = 5,
                    IsDraggable = true
                };
                map.Pins.Add(pin);
                // The span is 0.01 degrees each way, about 1.1 km north to south.
                var mapCenter = new MapSpan(new Position(placedetail.Latitude, placedetail.Longitude), 0.01, 0.01);
                map.MoveToRegion(mapCenter);
                // The details panel binds to the prediction, not to the fetched place details.
                LocationDetails.BindingContext = selectedLocation;
            }
        }

        async void LocationConfirmed(System.Object sender, System.EventArgs e)
        {
            // pin stays null until place details load, so a tap before then, or after a failed
            // lookup, sends nothing.
            if (pin != null)
            {
                // This reads the pin's position at tap time, so a drag made after the lookup is
                // what gets sent.
                double Latitude = pin.Position.Latitude;
                double Longitude = pin.Position.Longitude;
                string UserId = await SecureStorage.GetAsync("UserId");
                // A dependant id takes precedence; if it is null and familyMemberId is -1, neither
                // branch runs and nothing is opened.
                if (dependantId != null)
                {
                    // A dependant request passes the dependant id as _userId and the stored user id in
                    // the fourth argument, with -1 for the family member.
                    RequestSuccessPage successPage = new RequestSuccessPage(medicalService, _userId: dependantId, Latitude, Longitude, UserId, -1, numberOfVisit);
                    await Navigation.PushAsync(successPage);
                }
                else if(familyMemberId != -1)
                {
                    // Here the stored user id is _userId, and the fourth argument is dependantId,
                    // which is null on this branch.
                    RequestSuccessPage successPage = new RequestSuccessPage(medicalService, _userId: UserId, Latitude, Longitude, dependantId, familyMemberId, numberOfVisit);
                    await Navigation.PushAsync(successPage);
                }
            }

        }

        protected override async void OnAppearing()
        {
            // The status bar colour is reset every time the page appears.
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor((Color)Application.Current.Resources["PrimaryDarkColor"]);
            base.OnAppearing();
        }
    }
}
