using Xamarin.Forms;

namespace ZenteTo.Controls
{
    /// <summary>
    /// The calendar's footer: the date selected on the calendar, read from its SelectedDate.
    /// </summary>
    public class CalendarFooter : ContentView
    {
        public CalendarFooter()
        {
            var dateLabel = new Label
            {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start
            };
            dateLabel.SetBinding(Label.TextProperty, "SelectedDate", stringFormat: "{0:dd MMMM yyyy}");
            Content = dateLabel;
        }
    }
}
