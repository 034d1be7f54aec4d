/*
 * Shows the signed-in user's name and photo from secure storage and loads their family members
 * from the API into a list. Tapping the user or a family member opens UserMedicalHistoryPage for
 * that person, passing either the user's id or the member's id.
 */
using ZenteTo.Models;
using ZenteTo.Services;
using System;
using System.Collections.ObjectModel;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserMedicalRecordsPage : ContentPage
    {
        ApiServices _apiServices = new ApiServices();
        ObservableCollection<FamilyMember> FamilyMembers = new ObservableCollection<FamilyMember>();
        public UserMedicalRecordsPage()
        {
            InitializeComponent();
            // Not awaited, because setData is async void: the page is built first and the fields
            // fill in once storage and the API reply.
            setData();
        }

        public async void setData()
        {
            string imgLink = await SecureStorage.GetAsync("ImageLink");
            FullName.Text = await SecureStorage.GetAsync("FullName");
            if (!string.IsNullOrEmpty(imgLink))
            {
                profile.Source = imgLink;
            }
            FamilyMembers = await _apiServices.GetFamilyMembers();
            if (FamilyMembers != null)
            {
                listFamilyMembers.ItemsSource = FamilyMembers;
                // Sized as rows of two items, 200 units per row; for example, 5 members gives
                // Math.Ceiling(2.5) = 3 rows, so 600.
                listFamilyMembers.HeightRequest = Math.Ceiling(FamilyMembers.Count / 2.0) * 200;
            }
        }

        async void FamilyMemberSelected(object sender, EventArgs e)
        {
			// BindingContext of the tapped Frame is its list item; any other context leaves
			// selectedFM null, so nothing opens.
			FamilyMember selectedFM = (sender as Frame).BindingContext as FamilyMember;
            if (selectedFM != null)
            {
                UserMedicalHistoryPage userRecord = new UserMedicalHistoryPage(null, selectedFM.FamilyMemberId, $"{selectedFM.FirstName} {selectedFM.LastName}");
                await Navigation.PushAsync(userRecord);
            }
        }

        async void PatientUserSelected(object sender, EventArgs e)
        {
            string patientId = await SecureStorage.GetAsync("UserId");
            string patientName = await SecureStorage.GetAsync("FullName");
            if(patientId != null)
            {
                // The user path passes -1 as the member id, where the member path passes null as
                // the patient id.
                UserMedicalHistoryPage userRecord = new UserMedicalHistoryPage(patientId, -1, patientName);
                await Navigation.PushAsync(userRecord);
            }
            
        }

        private void FlyOutOpener(object sender, EventArgs e)
        {
            Shell.Current.FlyoutIsPresented = true;
        }

        protected override async void OnAppearing()
        {
			DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor(Color.White);
			base.OnAppearing();
        }

    }
}
