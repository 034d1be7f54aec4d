/*
 * Lists family members fetched from the API service, with a waiting popup shown during the fetch
 * and an empty-state label shown when nothing comes back. The list loads in the constructor and
 * again each time the page appears, and the page's buttons open the add, edit, flyout and back
 * navigation.
 */
using System;
using Newtonsoft.Json;

using ZenteTo.Models;
using ZenteTo.Services;
using ZenteTo.Views.Templates;
using ZenteTo.Views.SponserDependant;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace ZenteTo.Views.DashboardMenus
{
    public partial class FamilyMembersMenuPage : ContentPage
    {
        ApiServices _apiServices = new ApiServices();
        public FamilyMembersMenuPage()
        {
            InitializeComponent();
            setFamilyMembers();

        }
        /// <summary>
        /// Only a null result shows the empty-state label. An empty collection is still bound, so
        /// the list is empty and the label stays hidden.
        /// </summary>
        async void setFamilyMembers()
        {
            await PopupNavigation.Instance.PushAsync(new WaitingPopup("Loading your family members ..."), true);
            ObservableCollection<FamilyMember> FamilyMembers = await _apiServices.GetFamilyMembers();
            try
            {
                // PopAllAsync closes every open popup, not just the waiting one, and any failure
                // here is ignored so the list still binds.
                await PopupNavigation.Instance.PopAllAsync(true);
            }
            catch
            {

            }
            if (FamilyMembers != null)
            {
                NoFamMember.IsVisible = false;
                BindableLayout.SetItemsSource(familyMemberList, FamilyMembers);
            }
            else
                NoFamMember.IsVisible = true;
        }
        async void AddFamilyMember(System.Object sender, System.EventArgs e)
        {
            var familyMember = new AddFamilyMemberPage();
            Navigation.PushAsync(familyMember);
        }
        protected override void OnAppearing()
        {
            DependencyService.Get<ZenteTo.Services.IStatusBarStyleManager>().SetStatusBarColor(Color.White);
            // The list reloads on every appearance, so changes made on the add or edit page show
            // after navigating back.
            setFamilyMembers();
        }
        void EditFamilyMember(System.Object sender, System.EventArgs e)
        {
            // The edit button's CommandParameter carries the bound FamilyMember. Any other
            // parameter casts to null, and nothing opens.
            FamilyMember member = (sender as ImageButton).CommandParameter as FamilyMember;
            if (member != null)
            {
                var editMember = new EditFamilyMemberPage(member);
                Navigation.PushAsync(editMember);
            }
        }
        void FlyOutOpener(System.Object sender, System.EventArgs e)
        {
            Shell.Current.FlyoutIsPresented = true;
        }
        async void BackClicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
