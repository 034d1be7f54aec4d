/*
 * Shows one medical service's logo, name, description and fee, and lets the user request it for
 * themselves, for a dependant or for a family member. A request for oneself goes straight to
 * RequestSuccessPage, while tapping a dependant or family member row goes to SearchLocationPage.
 * The dependant and family member lists are fetched from ApiServices only when their buttons are
 * pressed, then bound into bindable layouts. RequestForSelf and both row tap handlers check the
 * NumberOfVisit text before navigating. Across both lists, lastCell keeps track of the highlighted
 * row.
 */
using ZenteTo.Models;
using ZenteTo.Services;
using ZenteTo.Views.Templates;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Services
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestConfirmationPage : ContentPage
    {
        /// <summary>
        /// Shared by both row tap handlers, so tapping a row in either list clears the highlight
        /// left by the previous tap.
        /// </summary>
        Frame lastCell;
        ApiServices _apiServices = new ApiServices();
        MedicalService _medicalService;
        ObservableCollection<DependantInformation> dependants = new ObservableCollection<DependantInformation>();
        ObservableCollection<FamilyMember> FamilyMembers = new ObservableCollection<FamilyMember>();
        public RequestConfirmationPage(MedicalService medicalService)
        {
            InitializeComponent();
            Logo.Source = medicalService.Logo;
            Name.Text = medicalService.Name;
            Description.Text = medicalService.Description;
            // The fee is shown as the ServiceFee text with "ETB " in front of it.
            Fee.Text = "ETB " + medicalService.ServiceFee.ToString();
            _medicalService = medicalService;

        }
        /// <summary>
        /// The layout becomes visible before any data arrives. getDependants is async void and is
        /// not awaited, so setDependants may hide the layout again later if the fetch returns null.
        /// </summary>
        async void RequestForDependant(object sender, EventArgs e)
        {
            DependantLayout.IsVisible = true;
            getDependants();
        }
        protected override void OnAppearing()
        {
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor(Xamarin.Forms.Color.White);
            base.OnAppearing();
        }
        public async void getDependants()
        {
            busyIndicatorList.IsRunning = true;
            busyIndicatorList.IsVisible = true;
            // The dependant lookup is keyed by the PatientId kept in SecureStorage, not by the
            // UserId used by RequestForSelf.
            var PatientId = await SecureStorage.GetAsync("PatientId");
            dependants = await _apiServices.GetDependantUnderSponser(PatientId);
            // The busy indicator is stopped after binding, whether the result was null, empty or
            // filled.
            setDependants(dependants);
            busyIndicatorList.IsRunning = false;
            busyIndicatorList.IsVisible = false;
        }
        public async void setDependants(ObservableCollection<DependantInformation> dependants)
        {
            // A null result hides the whole dependant section, and an empty one shows a message
            // instead. A filled result hides the family member list. The items source is set even
            // for an empty list, which clears any rows bound earlier.
            if (dependants != null)
            {
                if (dependants.Count == 0)
                {
                    lblNoDependants.IsVisible = true;
                    lblNoDependants.Text = "You have no dependants";
                }
                else
                {
                    FamilyMemberLayout.IsVisible = false;
                    lblNoDependants.IsVisible = false;
                }
                BindableLayout.SetItemsSource(listDependents, dependants);
            }
            else
            {
                DependantLayout.IsVisible = false;
            }
        }


        async void RequestForSelf(object sender, EventArgs e)
        {
            DependantLayout.IsVisible = false;
            // TryParse rejects text such as "" or "x" with an alert, so int.Parse on the next line
            // only ever sees text like "3".
            if (!int.TryParse(NumberOfVisit.Text, out _)) { await DisplayAlert("", "Please enter the number of visits.", "Ok"); return; }
            int numberOfVisit = int.Parse(NumberOfVisit.Text);
            var userId = await SecureStorage.GetAsync("UserId");
            // For a self request, this page passes the stored UserId with null and -1 for the
            // other arguments.
            await Navigation.PushAsync(new RequestSuccessPage(_medicalService, userId, null, null, null, -1, numberOfVisit));
        }
        async void OnSelectedDependant(object sender, ItemTappedEventArgs e)
        {
            var userId = (e.Item as DependantInformation).UserId;
            // Passes -1 for both numeric arguments and does not read NumberOfVisit, unlike
            // DependatsViewCell_Tapped.
            await Navigation.PushAsync(new SearchLocationPage(_medicalService, userId, -1, -1));
        }

        private async void FamilyMemberViewCell_Tapped(object sender, EventArgs e)
        {
            if (lastCell != null)
            {
                lastCell.BackgroundColor = Color.Transparent;
            }
            // The previous highlight is cleared first, so at most one row stays LightCyan.
            Frame frame = (Frame)sender;
            if (frame != null)
            {
                frame.BackgroundColor = Color.LightCyan;
                lastCell = frame;
            }
            var tappedFrame = sender as Frame;
            // The tapped item is read from the first gesture recognizer's CommandParameter. The
            // row template must therefore attach a TapGestureRecognizer first, with a FamilyMember
            // bound to it, or the casts throw.
            if (tappedFrame.GestureRecognizers.Count > 0)
            {
                var tapRecoginzer = (TapGestureRecognizer)tappedFrame.GestureRecognizers[0];
                var familyMember = (FamilyMember)tapRecoginzer.CommandParameter;
                var memberId = familyMember.FamilyMemberId;
                // NumberOfVisit is a numeric entry with MaxLength 2 and default "1"; empty or
                // non-numeric text is refused with an alert before int.Parse.
                if (!int.TryParse(NumberOfVisit.Text, out _)) { await DisplayAlert("", "Please enter the number of visits.", "Ok"); return; }
                int numberOfVisit = int.Parse(NumberOfVisit.Text);
                // The family member path passes null as the user id and the member id in its
                // place.
                await Navigation.PushAsync(new SearchLocationPage(_medicalService, null, memberId, numberOfVisit));
            }
        }
        async void RequestForFamilyMember(object sender, EventArgs e)
        {
            // The popup is shown before the fetch. A null result leaves the visible layouts
            // unchanged.
            await PopupNavigation.Instance.PushAsync(new WaitingPopup("Loading Family Members ..."), true);
            FamilyMembers = await _apiServices.GetFamilyMembers();

            if (FamilyMembers != null)
            {
                DependantLayout.IsVisible = false;
                FamilyMemberLayout.IsVisible = true;
                BindableLayout.SetItemsSource(listFamilyMembers, FamilyMembers);
            }

            try
            {
                // The popup is closed whether or not members were returned, and any exception from
                // closing it is swallowed.
                await PopupNavigation.Instance.PopAllAsync(true);
            }
            catch
            {
            }
        }
      
        private async void DependatsViewCell_Tapped(object sender, EventArgs e)
        {
            if (lastCell != null)
            {
                lastCell.BackgroundColor = Color.Transparent;
            }
            Frame frame = (Frame)sender;
            if (frame != null)
            {
                frame.BackgroundColor = Color.LightCyan;
                lastCell = frame;
            }
            var tappedFrame = sender as Frame;
            if (tappedFrame.GestureRecognizers.Count > 0)
            {
                var tapRecoginzer = (TapGestureRecognizer)tappedFrame.GestureRecognizers[0];
                var dependant = (DependantInformation)tapRecoginzer.CommandParameter;
                var userId = dependant.UserId;
                if (!int.TryParse(NumberOfVisit.Text, out _)) { await DisplayAlert("", "Please enter the number of visits.", "Ok"); return; }
                int numberOfVisit = int.Parse(NumberOfVisit.Text);
                // This is the same as the family member path but passes the dependant's UserId and
                // -1 as the member id.
                await Navigation.PushAsync(new SearchLocationPage(_medicalService, userId, -1, numberOfVisit));
            }
        }
        private async void BackButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
