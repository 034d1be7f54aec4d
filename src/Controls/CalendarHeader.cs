using Xamarin.Forms;

namespace ZenteTo.Controls
{
    /// <summary>
    /// The calendar's header: the month and year shown, read from the calendar's MonthYear, between
    /// the arrows to the previous and next month (the calendar's PrevMonthCommand and NextMonthCommand).
    /// </summary>
    public class CalendarHeader : ContentView
    {
        public CalendarHeader()
        {
            var monthLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            monthLabel.SetBinding(Label.TextProperty, "MonthYear", stringFormat: "{0:MMMM yyyy}");
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { Arrow("<", "PrevMonthCommand"), monthLabel, Arrow(">", "NextMonthCommand") }
            };
        }

        static Button Arrow(string text, string command)
        {
            var arrow = new Button { Text = text, FontSize = 18, BackgroundColor = Color.Transparent };
            arrow.SetBinding(Button.CommandProperty, command);
            arrow.SetBinding(Button.TextColorProperty, "ArrowsColor");
            return arrow;
        }
    }
}
