/*
 * Shows a selected place prediction on a map. The constructor stores the prediction and starts an
 * async details lookup by its place id. That lookup drops a draggable pin at the returned
 * coordinates, zooms there, and binds the details panel. The confirm handler later reads the pin's
 * current position and shows the latitude in an alert.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.GoogleMaps;
using ZenteTo.Services;
using ZenteTo.Models;

namespace ZenteTo.Views.Test
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmLocationPage : ContentPage
    {
        private GooglePlaceAutoCompletePrediction selectedLocation;
        private GoogleMapsApiService googleMapsApi = new GoogleMapsApiService();
        /// <summary>
        /// Starts as an unplaced pin and is replaced once details arrive. Confirming before then
        /// reports this default pin's position.
        /// </summary>
        private Pin pin = new Pin();
        public ConfirmLocationPage(GooglePlaceAutoCompletePrediction _selectedLocation)
        {
            InitializeComponent();

            selectedLocation = _selectedLocation;

            pinLocation();
        }

        /// <summary>
        /// Being async void, it is not awaited by the constructor, so the page shows before the pin
        /// exists.
        /// </summary>
        private async void pinLocation()
        {
            GooglePlace place = await googleMapsApi.GetPlaceDetails(selectedLocation.PlaceId);

            // On a null lookup result, no pin is added, the map is not moved and the details panel
            // keeps no binding context.
            if (place != null)
            {
                pin = new Pin
                {
                    Icon = Device.RuntimePlatform == Device.Android ?
                           BitmapDescriptorFactory.FromBundle("person.png") :
                           BitmapDescriptorFactory.FromView(new Image
                           {
                               Source = "doc_marker.png",
                               WidthRequest = 25,
                               HeightRequest = 25
                           }),
                    Type = PinType.SavedPin,
                    Label = "",
                    Position = new Position(place.Latitude, place.Longitude),
                    ZIndex = 5,
                    IsDraggable = true
                };
                map.Pins.Add(pin);

                // A 0.01 by 0.01 degree span centred on the place gives a close zoom around the
                // pin.
                var mapSpan = new MapSpan(new Position(place.Latitude, place.Longitude), 0.01, 0.01);
                map.MoveToRegion(mapSpan, true);


                LocationDetails.BindingContext = selectedLocation;
            }

        }

        private async void LocationConfirmed(object sender, EventArgs e)
        {
            if(pin != null)
            {
                var lat = pin.Position.Latitude;
                var lon = pin.Position.Longitude;
                await DisplayAlert("", lat.ToString(), "Ok");
            }
        }
    }
}
