/*
 * A XAML-compiled page whose GoBack event handler pops the navigation stack back to its root page.
 */
using System;
using Xamarin.CommunityToolkit.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenteTo.Models;

namespace ZenteTo.Views.Services
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionSuccessPage : ContentPage
    {
        public SubscriptionSuccessPage(SubscribedService subscribedService, MedicalService medicalService, SubscriptionPlanInformation subscriptionPlanInformation)
        {
            InitializeComponent();
        }

        private async void GoBack (object sender, EventArgs e)
        {
            // PopToRootAsync removes every page above the root, so the user cannot navigate back
            // to this page or to the pages pushed before it.
            await Navigation.PopToRootAsync();
        }
    }
}
