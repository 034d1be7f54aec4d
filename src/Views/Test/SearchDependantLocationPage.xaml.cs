/*
 * Lets the user search for a place by text, shows autocomplete predictions, and keeps picked
 * places as a JSON list in app preferences under "search_history". The constructor loads that
 * history into the list. Typing three or more characters swaps in live predictions and hides the
 * history header, while shorter text brings the history back. Selecting an item adds it to the
 * stored history if it is not already there, then pushes a confirmation page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using ZenteTo.Models;
using ZenteTo.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZenteTo.Views.Test {
    public partial class SearchDependantLocationPage : ContentPage
    {
        /// <summary>
        /// Cached copy of the stored history. It is null when nothing is stored or after clearing,
        /// and the text-changed handler uses that to choose between reloading history and emptying
        /// the list.
        /// </summary>
        private List<GooglePlaceAutoCompletePrediction> PreferencePlaces;
		GoogleMapsApiService googleMapsApi = new GoogleMapsApiService();
	
		public SearchDependantLocationPage()
		{
			InitializeComponent();
			setPreference();
		}

		public async void setPreference() {
			string storedHistory = Preferences.Get("search_history", null);
            if (storedHistory != null) {
				PreferencePlaces = JsonConvert.DeserializeObject<List<GooglePlaceAutoCompletePrediction>>(storedHistory);
				list.ItemsSource = PreferencePlaces;
			}
		}
		async void SearchTextChanged(object sender, TextChangedEventArgs e)
		{
            // With a null Text, "?." makes this comparison false, so the history branch runs.
            if (SearchBar.Text?.Length > 2) {
                //hide history ui
				var placesResult = await googleMapsApi.GetPlaces(SearchBar.Text);
				// A lookup for text that has changed since is out of date.
				if (SearchBar.Text != e.NewTextValue)
					return;
                var predictions = placesResult.AutoCompletePlaces;

                // When no predictions come back, the items already in the list stay shown.
                if(predictions != null && predictions.Count > 0){
					var places = new System.Collections.ObjectModel.ObservableCollection<GooglePlaceAutoCompletePrediction>(predictions);
					list.ItemsSource = places;
                }
				
				historyHeader.IsVisible = false;
                
			} else {
				//show history ui
                if(PreferencePlaces != null){
					setPreference();
                } else {
					list.ItemsSource = null;
				}
				historyHeader.IsVisible = true;
			}
		}

		async void LocationSelected(object sender, SelectedItemChangedEventArgs e)
		{
			var selectedLocation = e.SelectedItem as GooglePlaceAutoCompletePrediction;
            if(selectedLocation != null){
				string storedHistory = Preferences.Get("search_history", null);
                if(storedHistory == null){
					List<GooglePlaceAutoCompletePrediction> itemSet = new List<GooglePlaceAutoCompletePrediction>() {
						selectedLocation
					};
					string historySerialized = JsonConvert.SerializeObject(itemSet);
					Preferences.Set("search_history", historySerialized);
					
                }else {
					List<GooglePlaceAutoCompletePrediction> searchHistory = JsonConvert.DeserializeObject<List<GooglePlaceAutoCompletePrediction>>(storedHistory);
					if(!searchHistory.Contains(selectedLocation)){
						searchHistory.Add(selectedLocation);
						string searchSerialized = JsonConvert.SerializeObject(searchHistory);
						Preferences.Set("search_history", searchSerialized);
					}
				}
				var confirmLocationPage = new ConfirmLocationPage(selectedLocation);
				await Navigation.PushAsync(confirmLocationPage);
            }
		}

		void ClearHistory(object sender, EventArgs e)
		{
			// Clearing both the stored key and the cached field stops the next short-text change
			// from reloading the old history.
			Preferences.Remove("search_history");
			PreferencePlaces = null;
			list.ItemsSource = null;
		}
    }
}
