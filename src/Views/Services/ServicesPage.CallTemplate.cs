/*
 * Builds the item template for a tappable call card and finds theme colors for it. Each card is a
 * rounded frame holding an icon and a label bound to the item's PhoneNumber, with a tap routed to
 * CallTapped. Colors are looked up in the page's resources first, then the application's.
 */
using PanCardView.EventArgs;
using ZenteTo.Helper;
using ZenteTo.Models;
using ZenteTo.Services;
using ZenteTo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZenteTo.Views.Services
{
    public partial class ServicesPage : ContentPage
    {
        private DataTemplate CreateCallTemplate()
        {
            // The factory runs once per displayed item, so each card gets its own frame, label and
            // tap recognizer.
            return new DataTemplate(() =>
            {
                var callFrame = new Frame
                {
                    Padding = new Thickness(10),
                    BackgroundColor = (Color)FindResource("PrimaryLightColor"),
                    BorderColor = Color.Gray,
                    CornerRadius = 10f
                };

                var tap = new TapGestureRecognizer();
                // The "." path binds the recognizer to the whole item, so the item stays attached
                // to the tap.
                tap.SetBinding(BindableObject.BindingContextProperty, ".");
                tap.Tapped += CallTapped;
                callFrame.GestureRecognizers.Add(tap);

                var row = new StackLayout { Orientation = StackOrientation.Horizontal };
                row.Children.Add(new Image { HeightRequest = 15, Source = "call_green" });

                var phoneLabel = new Label
                {
                    FontSize = 16,
                    TextColor = (Color)FindResource("PrimaryDarkColor")
                };
                phoneLabel.SetBinding(Label.TextProperty, "PhoneNumber");
                row.Children.Add(phoneLabel);

                callFrame.Content = row;
                return callFrame;
            });
        }

        private object FindResource(string key)
        {
            // Page-level resources win over application-wide ones with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // The dictionary indexer throws KeyNotFoundException when the key is absent here too.
            return Application.Current.Resources[key];
        }
    }
}
