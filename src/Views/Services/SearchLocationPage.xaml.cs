/*
 * Runs a place search for a medical service booking. Typed text of three or more characters is
 * sent to GoogleMapsApiService, and its predictions fill `list`; shorter text shows the saved
 * search history instead. Picking a place appends it to a JSON list stored in Preferences under
 * "search_history", then pushes ConfirmLocationPage for the dependant or family member the page
 * was opened for. The constructor loads the history once, and PreferencePlaces keeps that copy
 * between keystrokes until ClearHistory sets it to null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ZenteTo.Models;
using Xamarin.Forms;
using XamarinFastEntry;
using ZenteTo.Services;
using ZenteTo.Views;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace ZenteTo.Views.Services
{
    public partial class SearchLocationPage : ContentPage
    {
        GoogleMapsApiService googleMapsApi = new GoogleMapsApiService();
        /// <summary>
        /// History as last read from Preferences; it stays null when nothing was stored at load
        /// time or after ClearHistory, and SearchTextChanged uses that null to decide between
        /// reloading and emptying the list.
        /// </summary>
        List<GooglePlaceAutoCompletePrediction> PreferencePlaces;

        MedicalService medicalService;
        string dependantId;
        
        /// <summary>
        /// -1 marks "no value" for both ints, and the constructor and LocationSelected compare
        /// against it.
        /// </summary>
        int familyMemberId = -1;
        int numberOfVisit = -1;

        public SearchLocationPage(MedicalService _medicalService, string _dependantId = null, int _familyMemberId = -1, int _numberOfVisit = -1)
        {
            InitializeComponent();
            
            // A dependant id wins over a family member id here and in LocationSelected; with
            // neither, the title set in XAML is kept.
            if (_dependantId != null) Title = "Search Dependant Location";
            else if (_familyMemberId != -1) Title = "Search Family Member Location";

            medicalService = _medicalService;
            dependantId = _dependantId;
            familyMemberId = _familyMemberId;
            numberOfVisit = _numberOfVisit;
            
            setPreference();
        }

        /// <summary>
        /// Re-reads storage on every call, so a missing key leaves both PreferencePlaces and the
        /// list as they were.
        /// </summary>
        async public void setPreference()
        {
            var preferences = Preferences.Get("search_history", null);
            if (preferences != null)
            {
                PreferencePlaces = JsonConvert.DeserializeObject<List<GooglePlaceAutoCompletePrediction>>(preferences); 
                list.ItemsSource = PreferencePlaces;
            }
            
        }

        async void SearchTextChanged(object sender, TextChangedEventArgs e)
        {
            // Null text makes the length null, and the comparison is then false, so it falls to
            // the history branch. For example, "ab" shows history, while "abc" starts a search.
            if (SearchBar.Text?.Length > 2)
            {
                // Each keystroke past two characters starts its own request; a reply for text that
                // has changed since is dropped, so the list follows the current text.
                var query = SearchBar.Text;
                List<GooglePlaceAutoCompletePrediction> Searchplaces = (await googleMapsApi.GetPlaces(query)).AutoCompletePlaces;
                if (query != SearchBar.Text)
                    return;
                // A null or empty result keeps whatever the list already showed, though the
                // history header is still hidden.
                if (Searchplaces != null)
                    if(Searchplaces.Count > 0 )
                    {
                        ObservableCollection<GooglePlaceAutoCompletePrediction> places = new ObservableCollection<GooglePlaceAutoCompletePrediction>
                            (Searchplaces);   
                        
                        list.ItemsSource = places;
                    }
                historyHeader.IsVisible = false;
            }                      
            else
            {
                // Calls setPreference to reload from storage rather than rebinding the cached
                // list, so places saved since the page opened can appear.
                if (PreferencePlaces != null)
                {
                    setPreference();
                }
                else
                {
                    list.ItemsSource = null;
                }
                historyHeader.IsVisible = true;
            }
        }

        async void LocationSelected(System.Object sender, SelectedItemChangedEventArgs e)
        {
            var choosenlocation = e.SelectedItem as GooglePlaceAutoCompletePrediction;
            
            if (choosenlocation != null)
            {

                // It's for SearchHistoryFeature

                string preferences = Preferences.Get("search_history", null);
                // The first selection ever starts a one-item history.
                if(preferences == null)
                {

                    List<GooglePlaceAutoCompletePrediction> newpreferences = new List<GooglePlaceAutoCompletePrediction>();
                    newpreferences.Add(choosenlocation);

                    string jsonPreferences = JsonConvert.SerializeObject(newpreferences);
                    Preferences.Set("search_history", jsonPreferences);
                }
                else
                {
                    List<GooglePlaceAutoCompletePrediction> allpreferences = JsonConvert.DeserializeObject<List<GooglePlaceAutoCompletePrediction>>(preferences); 
                    if(allpreferences != null && allpreferences.Count > 0 )
                    {
                        bool isExistedPlace = false;
                        foreach (var place in allpreferences)
                        {
                            // Places match by PlaceId only, so choosing a stored place again
                            // leaves the history unchanged. New places are appended at the end.
                            if(place.PlaceId == choosenlocation.PlaceId)
                            {
                                isExistedPlace = true;
                                break;
                            }
                        }

                        if (!isExistedPlace)
                        {
                            allpreferences.Add(choosenlocation);
                            string jsonPreferences = JsonConvert.SerializeObject(allpreferences);
                            Preferences.Set("search_history", jsonPreferences);
                        }
                    }                                                          
                }
                
                // Navigation happens only for a dependant or a family member, and the other
                // identity is passed as null or -1 so ConfirmLocationPage receives just one.
                if (dependantId != null)
                {
                    ConfirmLocationPage confirmlocation = new ConfirmLocationPage(
                        choosenlocation, medicalService, dependantId, -1, numberOfVisit);
                    await Navigation.PushAsync(confirmlocation);
                }
                else if (familyMemberId != -1)
                {
                    ConfirmLocationPage confirmlocation = new ConfirmLocationPage(
                        choosenlocation, medicalService, null, familyMemberId, numberOfVisit);
                    await Navigation.PushAsync(confirmlocation);
                }
            }   
        }
        
        private void ClearHistory(object sender, EventArgs e)
        {
            // Removing the key makes the next setPreference call find nothing, so the list stays
            // empty until a new selection is saved.
            Preferences.Remove("search_history");
            // Clearing empties the list and the PreferencePlaces cache at once.
            PreferencePlaces = null;
            list.ItemsSource = null;
        }

        async void BackButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        protected override async void OnAppearing()
        {
            // Asks the platform's registered IStatusBarStyleManager to set a white status bar each
            // time the page is shown.
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor(Color.White);
            base.OnAppearing();
        }
    }

}
