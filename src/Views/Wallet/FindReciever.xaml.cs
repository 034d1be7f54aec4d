/*
 * A wallet page that looks up a payment recipient from the search box text through ApiServices,
 * then either opens EnterAmountPage with the result and the balance given to the constructor or
 * shows an error in lblError.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenteTo.Services;
using ZenteTo.Models;

namespace ZenteTo.Views.Wallet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FindReciever : ContentPage
    {
        ApiServices _apiServices = new ApiServices();
        /// <summary>
        /// Not used on this page except to hand on to EnterAmountPage.
        /// </summary>
        decimal _balance;
       
        public FindReciever(decimal balance)
        {
            InitializeComponent();
            _balance = balance;
        }

        async void SearchUser(object sender, EventArgs e)
        {
            // Height 0 hides any earlier error; each failure path sets it back to 20 so the
            // message shows.
            lblError.HeightRequest = 0;
            busyIndicator.IsRunning = true;
            busyIndicator.IsVisible = true;
            if (!string.IsNullOrEmpty(searchText.Text))
            {
                DependantInformation dependantInformation = await _apiServices.GetDependantInformation(searchText.Text);
                busyIndicator.IsRunning = false;
                busyIndicator.IsVisible = false;
                if (dependantInformation != null)
                {
                    await Navigation.PushAsync(new EnterAmountPage(dependantInformation, _balance));
                }
                else
                {
                    lblError.HeightRequest = 20;
                    lblError.Text = "User not found. check the information and try again.";
                }
            }
            else
            {
                lblError.HeightRequest = 20;
                lblError.Text = "Please inserrt card number or username";
            }
            // Also clears the indicator on the empty-input path, which never reaches the reset
            // after the lookup.
            busyIndicator.IsRunning = false;
            busyIndicator.IsVisible = false;
        }

        void SearchValueChanged(object sender, TextChangedEventArgs e)
        {

            if(!string.IsNullOrEmpty(searchText.Text))
            {
                if (searchText.Text.Length > 0)
                {
                    // The countryCode control shows when the text starts with a digit or the box
                    // is empty, and hides otherwise: "5551" shows it, "anna" hides it.
                    if (char.IsDigit(searchText.Text[0]))
                    {
                        countryCode.IsVisible = true;
                    }
                    else
                    {
                        countryCode.IsVisible = false;
                    }
                }
                else
                {
                    countryCode.IsVisible = true;
                }
            }
            else
            {
                countryCode.IsVisible = true;
            }
        }
    }
}
