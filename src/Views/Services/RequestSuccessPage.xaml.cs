/*
 * Creates a medical service request for one location and follows it on a map. The constructor
 * picks the location: a dependant's coordinates with a requester id, a family member's
 * coordinates, or the device's own position. The chosen method sends the request through
 * ApiServices, may add a person pin, and stores the reply in currentRequestInfo. It then starts a
 * polling loop that sends that stored reply back every WaitingRefreshSeconds. Separately,
 * getActiveHcps adds a pin for each active provider while this happens. Every back action returns
 * to the root page.
 */
using ZenteTo.Helper;
using ZenteTo.Models;
using ZenteTo.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Services
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestSuccessPage : ContentPage
    {
        /// <summary>
        /// Single client for every server call on this page: listing active providers, creating
        /// requests and polling them.
        /// </summary>
        private ApiServices _apiServices = new ApiServices();
        /// <summary>
        /// Service chosen by the caller; its id goes into every request built here, and its name
        /// and description fill the header labels.
        /// </summary>
        private MedicalService medicalService;
        /// <summary>
        /// Request object filled by both AddMarkerInCurrentLocation and
        /// AddMarkerInDependantLocation; the constructor runs only one of them, so the two never
        /// share it. The family path builds its own FamilyMemberMedicalServiceRequest instead.
        /// </summary>
        MedicalServiceRequest msr = new MedicalServiceRequest();
        double myLatitude;
        double myLongitude;
        /// <summary>
        /// Set to element 0 of the provider list; stays null when the server returns null or an
        /// empty list.
        /// </summary>
        ActiveHcp firstActiveHcp;
        string userId;
        /// <summary>
        /// Holds the create reply first, then each poll reply whose assignStatus is true; whatever
        /// it holds is what the next poll sends.
        /// </summary>
        RequestInfo currentRequestInfo;
        string requestType;

        /// <summary>
        /// Passed unchanged into the request wrapper; -1 when the caller gives no visit count.
        /// </summary>
        int numberOfVisit = -1;
        /// <summary>
        /// Wait before the first poll and between polls: with 45, the first refresh comes about 45
        /// seconds after the request is created, then one every 45 seconds while the server keeps
        /// answering with assignStatus true.
        /// </summary>
        int WaitingRefreshSeconds = 45;


        /// <summary>
        /// Branch order matters: coordinates plus requesterId win even when a family member id is
        /// also given. Coordinates with a family member id of 0 or less, or only one coordinate,
        /// fall through to the device location path.
        /// </summary>
        public RequestSuccessPage(MedicalService _medicalService, string _userId, double? Latitude = null, double? Longitude = null, string requesterId = null, int _familyMemberId = -1, int _numberOfVisit = -1)
        {
            medicalService = _medicalService;
            userId = _userId;
            numberOfVisit = _numberOfVisit;
            // Must run before getActiveHcps and the header lines, because they use the map and
            // labels created from the XAML.
            InitializeComponent();
            // Not awaited, so provider pins load while the request is being created; the order in
            // which pins reach the map is not fixed.
            getActiveHcps();
            MedicalServiceTitle.Text = "Medical Service: " + medicalService.Name;
            MedicalServiceDescription.Text = medicalService.Description;
            if (Latitude != null && Longitude != null && requesterId != null)
            {
                AddMarkerInDependantLocation(Latitude, Longitude, requesterId);
            }
            else if (Latitude != null && Longitude != null && _familyMemberId > 0)
            {
                AddMarkerInFamilyMemberLocation(Latitude, Longitude, _familyMemberId);
            }
            else
            {
                AddMarkerInCurrentLocation();
            }

        }
        /// <summary>
        /// Family member path: centres the map on the given coordinates, sends a family member
        /// request, pins the location and starts RefreshFMRequest. Unlike the dependant path, it
        /// also turns on the my-location button and the user's own dot.
        /// </summary>
        private async void AddMarkerInFamilyMemberLocation(double? Latitude, double? Longitude, int familyMemberId)
        {
            try
            {
                map.UiSettings.MyLocationButtonEnabled = true;
                map.IsShowingUser = true;
                if (Latitude != null && Longitude != null && familyMemberId != -1)
                {
                    // Centres a half-mile radius span on the family member's coordinates before
                    // the server call, so the map is placed even if the request later fails.
                    map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position((double)Latitude, (double)Longitude), Distance.FromMiles(.5)));
                    // Set the request informations
                    FamilyMemberMedicalServiceRequest fmsr = new FamilyMemberMedicalServiceRequest();
                    fmsr.MedicalServiceId = medicalService.MedicalServiceId;
                    fmsr.PatientUserId = userId;
                    fmsr.FamilyMemberId = familyMemberId;
                    fmsr.PatientLatitude = (double)Latitude;
                    fmsr.PatientLongitude = (double)Longitude;
                    fmsr.Status = MedicalRequestStatus.Pending;
                    fmsr.DateCreated = DateTime.Now;
                    // Create a wrapper object
                    FamilyMedicalRequestInformation fmedicalRequestInformation = new FamilyMedicalRequestInformation();
                    fmedicalRequestInformation.familyMedicalServiceRequest = fmsr;
                    // NumberOfVisit travels in the wrapper, not in the request object itself.
                    fmedicalRequestInformation.NumberOfVisit = numberOfVisit;

                    // Call the server method to save the requests
                    var requestInfo = await _apiServices.CreateFamilyMemberServiceRequest(fmedicalRequestInformation);

                    // A null reply counts as failure: alert and go back one page. A non-null reply
                    // adds the pin whatever its id.
                    if (requestInfo != null)
                    {
                        // Add pins
                        Pin MyPin = new Pin()
                        {
                            Icon = Device.RuntimePlatform == "Android" ? BitmapDescriptorFactory.FromBundle("person.png") : BitmapDescriptorFactory.FromView(new Image { Source = "person.png", WidthRequest = 25, HeightRequest = 25 }),
                            Type = PinType.Place,
                            Label = "",
                            Position = new Position(fmsr.PatientLatitude, fmsr.PatientLongitude),
                            ZIndex = 5
                        };
                        map.Pins.Add(MyPin);

                        // A positive MedicalRequestId means the request was stored, so it is kept
                        // for polling. If the id is 0 or less but assignStatus is true, neither
                        // branch runs: the pin stays and no polling starts.
                        if (requestInfo.MedicalRequestId > 0)
                        {
                            // Save the request info
                            currentRequestInfo = requestInfo;

                            // Starts the family variant of the polling loop; being async void, it
                            // runs on after this method ends.
                            RefreshFMRequest();
                        }
                        else if (!requestInfo.assignStatus)
                        {
                            // Pops to root, not one page, so the user leaves the whole request
                            // flow.
                            await DisplayAlert("", "Unable to find active Health care provider in your family member nearby. We will assign and contact you as soon as available. Thank you.", "Ok");
                            await Navigation.PopToRootAsync();
                        }
                    }
                    else
                    {
                        await DisplayAlert("", "Failed Processing your request. Please try again.", "Ok");
                        await Navigation.PopAsync();
                    }

                }
                else
                {
                    await DisplayAlert("", "Failed Processing dependant location. Please try again.", "Ok");
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                // Any exception from the map or the server call ends up here: one alert, then back
                // one page.
                await DisplayAlert("Failed", "Loading map failed. Please try again.", "Ok");
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Adds one doctor pin per active provider at its coordinates. Android loads the bundled
        /// image directly; other platforms render a 25 by 25 Image view as the icon.
        /// </summary>
        public async void getActiveHcps()
        {
            var activeHcps = await _apiServices.GetActiveHcps();
            if (activeHcps != null)
            {
                if (activeHcps.Count > 0)
                {
                    foreach (var hcp in activeHcps)
                    {
                        Pin DocPin = new Pin()
                        {
                            Icon = Device.RuntimePlatform == "Android" ? BitmapDescriptorFactory.FromBundle("doc_marker.png") : BitmapDescriptorFactory.FromView(new Image { Source = "doc_marker.png", WidthRequest = 25, HeightRequest = 25 }),
                            Type = PinType.Place,
                            Label = "",
                            Position = new Position(hcp.Latitude, hcp.Longitude),
                            ZIndex = 5
                        };
                        map.Pins.Add(DocPin);
                    }
                    // Taken after all pins are added, and only when the list has at least one
                    // entry.
                    firstActiveHcp = activeHcps[0];
                }

            }

        }
        /// <summary>
        /// Polls the server for an assignment. The loop keeps going, replacing currentRequestInfo
        /// with each reply, for as long as the server answers with assignStatus true. A false reply
        /// stops it with an alert and a pop to root. A null reply stops it silently, and so does
        /// leaving the page (it then has no parent).
        /// </summary>
        private async void RefreshTheRequest()
        {
            bool status = true;
            // The first wait comes before any poll, so the server gets time to assign before the
            // first refresh.
            await Task.Delay(TimeSpan.FromSeconds(WaitingRefreshSeconds));
            while (status && Parent != null)
            {
                var requestInfo = await _apiServices.RefreshRequest(currentRequestInfo);
                // Parent is checked again after the await because the page may have been left
                // while the server call was running.
                if (requestInfo != null && Parent != null)
                {
                    if (requestInfo.assignStatus)
                    {
                        currentRequestInfo = requestInfo;
                        status = true;
                    }
                    else
                    {
                        status = false;
                        await DisplayAlert("", "Unable to find online nearby HCP for your request. Your request is recorded and we will contact you as soon as available. Thank you.", "Ok");
                        await Navigation.PopToRootAsync();
                    }
                }
                else
                {
                    status = false;
                }
                // Waits only when the loop continues, so a stopping reply ends it at once.
                if (status)
                {
                    await Task.Delay(TimeSpan.FromSeconds(WaitingRefreshSeconds));
                }

            }

        }

        /// <summary>
        /// Same loop and stop rules as RefreshTheRequest, but calls the family member refresh
        /// endpoint; only the family path starts it.
        /// </summary>
        private async void RefreshFMRequest()
        {
            bool status = true;
            await Task.Delay(TimeSpan.FromSeconds(WaitingRefreshSeconds));
            while (status && Parent != null)
            {
                // On the first pass this sends the create reply; after that it sends the latest
                // reply that had assignStatus true.
                var requestInfo = await _apiServices.RefreshFMRequest(currentRequestInfo);
                if (requestInfo != null && Parent != null)
                {
                    if (requestInfo.assignStatus)
                    {
                        currentRequestInfo = requestInfo;
                        status = true;
                    }
                    else
                    {
                        status = false;
                        await DisplayAlert("", "Unable to find online nearby HCP for your request. Your request is recorded and we will contact you as soon as available. Thank you.", "Ok");
                        await Navigation.PopToRootAsync();
                    }
                }
                else
                {
                    status = false;
                }
                if (status)
                {
                    await Task.Delay(TimeSpan.FromSeconds(WaitingRefreshSeconds));
                }

            }

        }
        /// <summary>
        /// Device location path: needs granted when-in-use permission, gets a position, builds the
        /// request from it and starts RefreshTheRequest. It adds no person pin; the user's own dot
        /// shows the position instead.
        /// </summary>
        private async void AddMarkerInCurrentLocation()
        {
            try
            {
                // Get current location of the user.
                var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                if (status == PermissionStatus.Granted)
                {
                    // Tries the cached last known position first, and asks for a fresh Best
                    // accuracy fix only when no cached one exists.
                    var location = await Geolocation.GetLastKnownLocationAsync();
                    if (location == null)
                    {
                        location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Best));
                    }
                    if (location != null)
                    {
                        map.UiSettings.MyLocationButtonEnabled = true;
                        map.IsShowingUser = true;
                        map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(location.Latitude, location.Longitude), Distance.FromMiles(.5)));
                    }
                    else
                    {
                        // Hides the map and the success label before the alert, so the page shows
                        // neither while it is up.
                        map.IsVisible = false;
                        lblRequestSuccessfull.IsVisible = false;
                        await DisplayAlert("Failed", "Unable to get your location. Please try again.", "Ok");
                        await Navigation.PopAsync();
                        // Stops here, because the request below needs the coordinates.
                        return;
                    }

                    // Set location datas
                    msr.MedicalServiceId = medicalService.MedicalServiceId;
                    msr.PatientUserId = userId;
                    msr.PatientLatitude = location.Latitude;
                    msr.PatientLongitude = location.Longitude;
                    msr.Status = MedicalRequestStatus.Pending;
                    msr.DateCreated = DateTime.Now;

                    MedicalRequestInformation medicalRequestInformation = new MedicalRequestInformation();
                    medicalRequestInformation.medicalServiceRequest = msr;
                    medicalRequestInformation.NumberOfVisit = numberOfVisit;
                    // Sent data to server
                    var requestInfo = await _apiServices.CreateServiceRequest(medicalRequestInformation);
                    if (requestInfo != null)
                    {
                        // Same rule as the other paths: a positive id is kept and polled,
                        // otherwise a false assignStatus sends the user to root.
                        if (requestInfo.MedicalRequestId > 0)
                        {
                            // Save the request info
                            currentRequestInfo = requestInfo;
                            RefreshTheRequest();
                        }
                        else if (!requestInfo.assignStatus)
                        {
                            await DisplayAlert("", "Unable to find active Health care provider in your nearby. We will assign and contact you as soon as available. Thank you.", "Ok");
                            await Navigation.PopToRootAsync();
                        }
                    }
                    else
                    {
                        await DisplayAlert("", "Failed Processing your request. Please try again.", "Ok");
                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    map.IsVisible = false;
                    lblRequestSuccessfull.IsVisible = false;
                    await DisplayAlert("", "Please give location permission for Welrenex application and try again.", "Ok");
                    await Navigation.PopAsync();
                    // Asks for when-in-use permission after leaving the page, so a later attempt
                    // can pass the check at the top.
                    Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                map.IsVisible = false;
                lblRequestSuccessfull.IsVisible = false;
                await DisplayAlert("Failed", "Unable to get your location. Please try again.", "Close");
                await Navigation.PopAsync();
            }
            catch (FeatureNotEnabledException fneEx)
            {
                map.IsVisible = false;
                lblRequestSuccessfull.IsVisible = false;
                await DisplayAlert("Failed", "Please turn on location and try again.", "Ok");
                await Navigation.PopAsync();
                // Goes through the platform ILocSettings service and opens the location settings
                // only when it reports GPS as not available.
                if (!DependencyService.Get<ILocSettings>().isGpsAvailable())
                {
                    DependencyService.Get<ILocSettings>().OpenSettings();
                }
            }
            catch (PermissionException pEx)
            {
                map.IsVisible = false;
                lblRequestSuccessfull.IsVisible = false;
                await Navigation.PopAsync();
                Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }
            catch (Exception ex)
            {
                map.IsVisible = false;
                lblRequestSuccessfull.IsVisible = false;
                await DisplayAlert("Failed", "Loading map failed. Please try again.", "Ok");
                await Navigation.PopAsync();
            }
        }
        /// <summary>
        /// Dependant path: the patient is userId and the requester is requesterId, at the given
        /// coordinates. It turns the my-location button off and does not show the user's own dot,
        /// unlike the family path.
        /// </summary>
        private async void AddMarkerInDependantLocation(double? Latitude, double? Longitude, string requesterId)
        {
            try
            {
                map.UiSettings.MyLocationButtonEnabled = false;
                if (Latitude != null && Longitude != null && requesterId != null)
                {
                    map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position((double)Latitude, (double)Longitude), Distance.FromMiles(.5)));
                    // Set the request informations
                    msr.MedicalServiceId = medicalService.MedicalServiceId;
                    msr.PatientUserId = userId;
                    msr.RequesterUserId = requesterId;
                    msr.PatientLatitude = (double)Latitude;
                    msr.PatientLongitude = (double)Longitude;
                    msr.Status = MedicalRequestStatus.Pending;
                    msr.DateCreated = DateTime.Now;

                    MedicalRequestInformation medicalRequestInformation = new MedicalRequestInformation();
                    medicalRequestInformation.medicalServiceRequest = msr;
                    medicalRequestInformation.NumberOfVisit = numberOfVisit;

                    // Call the server method to save the requests
                    var requestInfo = await _apiServices.CreateServiceRequest(medicalRequestInformation);

                    // The person pin is added only after a non-null server reply, at the
                    // coordinates stored in msr.
                    if (requestInfo != null)
                    {
                        // Add pins
                        Pin MyPin = new Pin()
                        {
                            Icon = Device.RuntimePlatform == "Android" ? BitmapDescriptorFactory.FromBundle("person.png") : BitmapDescriptorFactory.FromView(new Image { Source = "person.png", WidthRequest = 25, HeightRequest = 25 }),
                            Type = PinType.Place,
                            Label = "",
                            Position = new Position(msr.PatientLatitude, msr.PatientLongitude),
                            ZIndex = 5
                        };
                        map.Pins.Add(MyPin);

                        if (requestInfo.MedicalRequestId > 0)
                        {
                            // Save the request info
                            currentRequestInfo = requestInfo;
                            // Dependant requests poll through the same endpoint as device location
                            // requests.
                            RefreshTheRequest();
                        }
                        else if (!requestInfo.assignStatus)
                        {
                            await DisplayAlert("", "Unable to find active Health care provider in your dependants nearby. We will assign and contact you as soon as available. Thank you.", "Ok");
                            await Navigation.PopToRootAsync();
                        }
                    }
                    else
                    {
                        await DisplayAlert("", "Failed Processing your request. Please try again.", "Ok");
                        await Navigation.PopAsync();
                    }

                }
                else
                {
                    await DisplayAlert("", "Failed Processing dependant location. Please try again.", "Ok");
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Failed", "Loading map failed. Please try again.", "Ok");
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Sets the status bar colour from the PrimaryColor app resource each time the page
        /// appears.
        /// </summary>
        protected override async void OnAppearing()
        {
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor((Color)Application.Current.Resources["PrimaryColor"]);
            base.OnAppearing();
        }
        /// <summary>
        /// Returning true stops the default one-page back step, so the hardware back button goes to
        /// root instead; the pop task is not awaited because this override is synchronous.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Navigation.PopToRootAsync();
            return true;

        }
        /// <summary>
        /// Handler wired in the XAML; it sends the user to the root page just as the hardware back
        /// button does.
        /// </summary>
        private async void BackButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopToRootAsync();
        }
    }
}
