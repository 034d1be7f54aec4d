using Xamarin.Forms;

namespace ZenteTo.Controls
{
    /// <summary>
    /// The calendar's header: the month and year shown, read from the calendar's MonthYear.
    /// </summary>
    public class CalendarHeader : ContentView
    {
        public CalendarHeader()
        {
            var monthLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Center
            };
            monthLabel.SetBinding(Label.TextProperty, "MonthYear", stringFormat: "{0:MMMM yyyy}");
            Content = monthLabel;
        }
    }
}
