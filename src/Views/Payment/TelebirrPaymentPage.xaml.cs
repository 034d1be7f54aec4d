/*
 * Loads the given address into a WebView and pops itself off the navigation stack when back is
 * clicked.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Payment
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TelebirrPaymentPage : ContentPage
    {
        public TelebirrPaymentPage(string webUrl)
        {
            InitializeComponent();
            // The Uri constructor throws on a null or relative address, so the page cannot be
            // built from one.
            webView.Source = new Uri(webUrl);
        }

        async void BackClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
