/*
 * Builds in code the view for one subscription plan: a scrollable card with the plan's name,
 * description, monthly and yearly fees in ETB and USD, and a Subscribe button. Every label and the
 * button bind to paths on the BindingContext the view receives, so no plan object is needed while
 * the view is built. Colors and the decimal converter are looked up first in the page's resources,
 * then the application's. The button hands its whole binding context to SubscribeToServiceClicked
 * through CommandParameter.
 */
using ZenteTo.Models;
using System;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Services
{
    public partial class ServicesPage : ContentPage
    {
        /// <summary>
        /// Page resources take precedence over application ones; if the key is in neither, the
        /// Application indexer throws KeyNotFoundException instead of returning null.
        /// </summary>
        private object GetResource(string key)
        {
            // Resources can be null on a page that defines none, so it is checked before the
            // lookup.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private object CreateSubscriptionPlanView()
        {
            // These casts throw InvalidCastException if a resource exists under the key but holds
            // another type, so the color keys must hold Color values and decimalConverter an
            // IValueConverter.
            var primaryColor = (Color)GetResource("PrimaryColor");
            var primaryLightColor = (Color)GetResource("PrimaryLightColor");
            var decimalConverter = (IValueConverter)GetResource("decimalConverter");

            var nameLabel = new Label
            {
                FontFamily = "Myriad-Bold",
                FontSize = 18,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = primaryColor
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));

            var descriptionLabel = new Label
            {
                Margin = new Thickness(5, 0),
                FontSize = 16,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                LineHeight = 1.2,
                TextColor = primaryColor
            };
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));

            var monthlyStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(monthlyStack, 0);
            // The ETB amount uses a text prefix while the USD amount uses "$" at a slightly larger
            // size; both go through the same converter before formatting.
            monthlyStack.Children.Add(CreateFeeLabel("FeeInETB", "ETB {0}", 18, "/month", primaryColor, decimalConverter));
            monthlyStack.Children.Add(CreateFeeLabel("FeeInUSD", "${0}", 20, "/month", primaryColor, decimalConverter));

            var discountLabel = new Label
            {
                FontSize = 13,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.DarkRed,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // The converter runs before StringFormat, so a converted value of "10" is shown as
            // "-10% for yearly subscription".
            discountLabel.SetBinding(Label.TextProperty,
                new Binding("YearlyDiscountRate", converter: decimalConverter, stringFormat: "-{0}% for yearly subscription"));

            var yearlyStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            yearlyStack.Children.Add(discountLabel);
            yearlyStack.Children.Add(CreateFeeLabel("YearlyFeeInETB", "ETB {0}", 18, "/year ", primaryColor, decimalConverter));
            yearlyStack.Children.Add(CreateFeeLabel("YearlyFeeInUSD", "${0}", 20, "/year ", primaryColor, decimalConverter));

            var feesStack = new StackLayout();
            // Both fee stacks get the same light-colored frame, so monthly and yearly prices
            // appear as two matching pills stacked vertically.
            feesStack.Children.Add(CreateFeeFrame(monthlyStack, primaryLightColor));
            feesStack.Children.Add(CreateFeeFrame(yearlyStack, primaryLightColor));

            var subscribeButton = new Button
            {
                BackgroundColor = primaryColor,
                CornerRadius = 10,
                FontSize = 16,
                Text = "Subscribe",
                TextColor = Color.White,
                TextTransform = TextTransform.None
            };
            subscribeButton.Clicked += SubscribeToServiceClicked;
            // Binding to "." puts the current BindingContext itself, the plan, into
            // CommandParameter, so it is reachable from the button when Clicked fires.
            subscribeButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

            var buttonStack = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            buttonStack.Children.Add(subscribeButton);

            var bottomStack = new StackLayout
            {
                Margin = new Thickness(0, 10, 0, 0),
                Padding = new Thickness(5),
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 15,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(bottomStack, 2);
            bottomStack.Children.Add(feesStack);
            bottomStack.Children.Add(buttonStack);

            var contentStack = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                Spacing = 10
            };
            contentStack.Children.Add(nameLabel);
            contentStack.Children.Add(descriptionLabel);
            contentStack.Children.Add(bottomStack);

            var cardFrame = new Frame
            {
                Margin = new Thickness(0),
                Padding = new Thickness(20, 20, 20, 25),
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                CornerRadius = 10,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Content = contentStack
            };

            // The vertical scrollbar is always shown so that a long description scrolls inside the
            // card instead of being cut off.
            var scrollView = new ScrollView
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Always,
                Content = cardFrame
            };

            // The scroll view is wrapped in a ContentView and returned as object, with the
            // BindingContext left unset here.
            return new ContentView { Content = scrollView };
        }

        /// <summary>
        /// Border and background share one color, so the frame draws a filled rounded shape with no
        /// distinct outline.
        /// </summary>
        private static Frame CreateFeeFrame(View content, Color color)
        {
            return new Frame
            {
                Padding = new Thickness(5, 15),
                BackgroundColor = color,
                BorderColor = color,
                CornerRadius = 20,
                Content = content
            };
        }

        /// <summary>
        /// Builds a label from two spans: the first is bound to path and formatted, for example
        /// "${0}" with a converted "9.99" giving "$9.99"; the second is fixed suffix text such as
        /// "/month".
        /// </summary>
        private static Label CreateFeeLabel(string path, string format, double fontSize, string suffix, Color textColor, IValueConverter converter)
        {
            var amountSpan = new Span();
            amountSpan.SetBinding(Span.TextProperty, new Binding(path, converter: converter, stringFormat: format));

            var formattedText = new FormattedString();
            formattedText.Spans.Add(amountSpan);
            // The suffix sets its own FontSize of 13, overriding the label's fontSize, which only
            // the bound amount span keeps.
            formattedText.Spans.Add(new Span { FontSize = 13, Text = suffix });

            return new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = fontSize,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = textColor,
                FormattedText = formattedText
            };
        }
    }
}
