/*
 * Builds, in code, the view for one medical history entry: a white, shadowed card holding a
 * horizontal row made of a coloured status strip, a day-and-month column, a faint divider, and a
 * column showing provider, reason and time. Every varying value comes from bindings by property
 * name, so the card shows data only once a BindingContext is set. A small RecordDate class pairs a
 * record id with an optional creation date.
 */
using ZenteTo.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Menus
{
    public partial class MedicalHistoryDetailPage : ContentPage
    {
        /// <summary>
        /// Each call returns a new, unshared tree. The bindings use string paths, so renaming a
        /// source property leaves that element empty with no compile-time error.
        /// </summary>
        private static View CreateHistoryItemView()
        {
            var statusBar = new BoxView
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 5d
            };
            // The strip has no colour of its own; the bound StatusColor supplies it. Its width of
            // 5 and FillAndExpand make it a full-height bar at the left edge.
            statusBar.SetBinding(VisualElement.BackgroundColorProperty, "StatusColor");

            var dayLabel = new Label
            {
                FontSize = 30d,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            dayLabel.SetBinding(Label.TextProperty, "Date");

            var monthLabel = new Label
            {
                FontSize = 18d,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            monthLabel.SetBinding(Label.TextProperty, "MonthName");

            // The fixed width of 90 keeps the date column the same size on every card, so dividers
            // line up in a list.
            var dateStack = new StackLayout
            {
                Padding = new Thickness(10d),
                HorizontalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                WidthRequest = 90d
            };
            dateStack.Children.Add(dayLabel);
            dateStack.Children.Add(monthLabel);

            // A width of 1 at 0.4 opacity gives a faint vertical line that stretches to the row's
            // height.
            var separator = new BoxView
            {
                BackgroundColor = Color.LightGray,
                HorizontalOptions = LayoutOptions.Start,
                Opacity = 0.4,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 1d
            };

            var providerLabel = new Label
            {
                FontSize = 18d,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            providerLabel.SetBinding(Label.TextProperty, "HCPName");

            var reasonLabel = new Label
            {
                FontSize = 18d,
                TextColor = Color.Gray
            };
            reasonLabel.SetBinding(Label.TextProperty, "Reason");

            var timeLabel = new Label
            {
                FontSize = 18d,
                TextColor = Color.Gray
            };
            timeLabel.SetBinding(Label.TextProperty, "Time");

            // FillAndExpand lets this column take the horizontal space left after the fixed-width
            // elements.
            var detailStack = new StackLayout
            {
                Padding = new Thickness(10d),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            detailStack.Children.Add(providerLabel);
            detailStack.Children.Add(reasonLabel);
            detailStack.Children.Add(timeLabel);

            // Order of Children sets left-to-right placement: strip, date, divider, details.
            var row = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            row.Children.Add(statusBar);
            row.Children.Add(dateStack);
            row.Children.Add(separator);
            row.Children.Add(detailStack);

            // Zero padding lets the status strip reach the card's edge, while the margin of 10
            // spaces cards apart.
            return new Frame
            {
                Margin = new Thickness(10d),
                Padding = new Thickness(0d),
                BackgroundColor = Color.White,
                HasShadow = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Content = row
            };
        }
    }

    /// <summary>
    /// A null DateCreated means the record has no known creation date.
    /// </summary>
    public class RecordDate
    {
        public int RecordId { get; set; }
        public DateTime? DateCreated { get; set; }
    }
}
