/*
 * Shows the signed-in user's family members, with buttons to add or edit one and to open the Shell
 * flyout. setFamilyMembers shows a waiting popup, fetches the list through ApiServices, closes the
 * popups, then either binds the list or shows the NoFamMember placeholder. It runs from the
 * constructor and again from OnAppearing.
 */
using System;
using System.Collections.ObjectModel;
using FFImageLoading.Forms;
using ZenteTo.Models;
using ZenteTo.Services;
using ZenteTo.Views.Templates;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.SponserDependant
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FamilyMembersPage : ContentPage
    {
        ApiServices _apiServices = new ApiServices();
        public FamilyMembersPage()
        {
            InitializeComponent();
            setFamilyMembers();
        }

        async void setFamilyMembers()
        {
            await PopupNavigation.Instance.PushAsync(new Templates.WaitingPopup("Loading your family members ..."));
            ObservableCollection<FamilyMember> FamilyMembers = await _apiServices.GetFamilyMembers();
            try
            {
                // PopAllAsync clears every popup, not only the waiting one, and any exception is
                // ignored so the list still updates.
                await PopupNavigation.Instance.PopAllAsync();
            }
            catch { }
            // Only null shows the placeholder; an empty collection is still bound and hides it.
            if (FamilyMembers != null)
            {
                NoFamMember.IsVisible = false;
                BindableLayout.SetItemsSource(familyMemberList, FamilyMembers);
            }
            else
            {
                NoFamMember.IsVisible = true;
            }

        }

        async void AddFamilyMember(object sender, System.EventArgs e)
        {
            AddFamilyMemberPage AddFamilyMemberPage = new AddFamilyMemberPage();
            Navigation.PushAsync(AddFamilyMemberPage);
        }

        protected override void OnAppearing()
        {
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor(Color.White);
            // Reloading on each appearance shows members added or edited on pushed pages, so the
            // first display loads twice.
            setFamilyMembers();
        }

        void EditFamilyMember(object sender, System.EventArgs e)
        {
            // The row's member comes from the button's CommandParameter; if it is null, nothing
            // opens.
            var fm = (sender as ImageButton).CommandParameter as FamilyMember;
            if (fm != null)
            {
                var page = new EditFamilyMemberPage(fm);
                Navigation.PushAsync(page);
            }

        }

        void FlyOutOpener(object sender, System.EventArgs e)
        {
            Shell.Current.FlyoutIsPresented = true;
        }
    }
}
