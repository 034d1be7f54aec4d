// Stands in for the calendar plugin's Calendar control: a month of day buttons in a plain Grid,
// with the header and footer views from the templates (their binding context is the calendar).
// Days that have entries in Events are marked with the event indicator colours and a dot; tapping a day
// selects it, and the entries of the selected day are shown below through EventTemplate.
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Plugin.Calendar.Models;

namespace Xamarin.Plugin.Calendar.Controls
{
    public class Calendar : ContentView
    {
        public static readonly BindableProperty EventsProperty =
            BindableProperty.Create(nameof(Events), typeof(EventCollection), typeof(Calendar),
                propertyChanged: (bindable, oldValue, newValue) => ((Calendar)bindable).Render());

        public static readonly BindableProperty SelectedDateProperty =
            BindableProperty.Create(nameof(SelectedDate), typeof(DateTime), typeof(Calendar), DateTime.Today,
                BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((Calendar)bindable).Render());

        public static readonly BindableProperty MonthYearProperty =
            BindableProperty.Create(nameof(MonthYear), typeof(DateTime), typeof(Calendar), new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1),
                BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((Calendar)bindable).Render());

        readonly ContentView headerSlot = new ContentView();
        readonly Grid monthGrid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
        readonly ContentView footerSlot = new ContentView();
        readonly StackLayout eventsLayout = new StackLayout();
        object headerSectionTemplate;
        DataTemplate footerSectionTemplate;
        DataTemplate eventTemplate;

        public Calendar()
        {
            for (int i = 0; i < 7; i++)
                monthGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerSlot.BindingContext = this;
            footerSlot.BindingContext = this;
            PrevMonthCommand = new Command(() => MonthYear = MonthYear.AddMonths(-1));
            NextMonthCommand = new Command(() => MonthYear = MonthYear.AddMonths(1));
            Content = new StackLayout { Children = { headerSlot, monthGrid, footerSlot, eventsLayout } };
            Render();
        }

        public EventCollection Events
        {
            get { return (EventCollection)GetValue(EventsProperty); }
            set { SetValue(EventsProperty, value); }
        }

        public DateTime SelectedDate
        {
            get { return (DateTime)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }

        // The first day of the month shown.
        public DateTime MonthYear
        {
            get { return (DateTime)GetValue(MonthYearProperty); }
            set { SetValue(MonthYearProperty, value); }
        }

        // For the header view: move to the previous or next month.
        public ICommand PrevMonthCommand { get; }

        public ICommand NextMonthCommand { get; }

        // A DataTemplate, or the header view itself.
        public object HeaderSectionTemplate
        {
            get { return headerSectionTemplate; }
            set
            {
                headerSectionTemplate = value;
                headerSlot.Content = value is DataTemplate template ? (View)template.CreateContent() : value as View;
            }
        }

        public DataTemplate FooterSectionTemplate
        {
            get { return footerSectionTemplate; }
            set
            {
                footerSectionTemplate = value;
                footerSlot.Content = (View)value?.CreateContent();
            }
        }

        public DataTemplate EventTemplate
        {
            get { return eventTemplate; }
            set
            {
                eventTemplate = value;
                Render();
            }
        }

        /// <summary>
        /// These colours are plain properties, so changing one does not redraw the grid until the
        /// next Render; in the plugin they are bindable properties.
        /// </summary>
        public Color ArrowsColor { get; set; } = Color.Default;

        public Color DaysTitleColor { get; set; } = Color.Default;

        public Color EventIndicatorColor { get; set; } = Color.Default;

        public Color EventIndicatorSelectedColor { get; set; } = Color.Default;

        public Color EventIndicatorSelectedTextColor { get; set; } = Color.Default;

        public Color EventIndicatorTextColor { get; set; } = Color.Default;

        public Color MonthLabelColor { get; set; } = Color.Default;

        public Color SelectedDateColor { get; set; } = Color.Default;

        public Color SelectedDayBackgroundColor { get; set; } = Color.Default;

        public Color TodayOutlineColor { get; set; } = Color.Default;

        public Color YearLabelColor { get; set; } = Color.Default;

        protected override void OnParentSet()
        {
            base.OnParentSet();
            Render();
        }

        // Rebuilds the month grid and the entries of the selected day.
        void Render()
        {
            monthGrid.Children.Clear();
            var format = CultureInfo.CurrentCulture.DateTimeFormat;
            int firstDay = (int)format.FirstDayOfWeek;
            for (int column = 0; column < 7; column++)
            {
                monthGrid.Children.Add(new Label
                {
                    Text = format.AbbreviatedDayNames[(firstDay + column) % 7],
                    TextColor = DaysTitleColor,
                    HorizontalTextAlignment = TextAlignment.Center
                }, column, 0);
            }

            var month = new DateTime(MonthYear.Year, MonthYear.Month, 1);
            int offset = ((int)month.DayOfWeek - firstDay + 7) % 7;
            int days = DateTime.DaysInMonth(month.Year, month.Month);
            for (int day = 0; day < days; day++)
            {
                var date = month.AddDays(day);
                bool selected = date == SelectedDate.Date;
                bool hasEvents = Events != null && Events.TryGetValue(date, out var entries) && entries.Count > 0;
                var button = new Button
                {
                    Text = (day + 1).ToString(CultureInfo.InvariantCulture),
                    Padding = 0,
                    BackgroundColor = hasEvents ? (selected ? EventIndicatorSelectedColor : EventIndicatorColor)
                                                : (selected ? SelectedDayBackgroundColor : Color.Default),
                    TextColor = hasEvents ? (selected ? EventIndicatorSelectedTextColor : EventIndicatorTextColor)
                                          : (selected ? SelectedDateColor : Color.Default),
                    BorderColor = date == DateTime.Today ? TodayOutlineColor : Color.Default,
                    BorderWidth = date == DateTime.Today ? 1 : 0
                };
                button.Clicked += (sender, e) => SelectedDate = date;
                int cell = offset + day;
                monthGrid.Children.Add(button, cell % 7, cell / 7 + 1);
                // The dot under a day that has entries.
                if (hasEvents)
                    monthGrid.Children.Add(new Label { Text = "•", TextColor = EventIndicatorColor, InputTransparent = true,
                        HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.End }, cell % 7, cell / 7 + 1);
            }

            eventsLayout.Children.Clear();
            if (eventTemplate != null && Events != null && Events.TryGetValue(SelectedDate.Date, out ICollection selectedEntries))
            {
                foreach (var entry in selectedEntries)
                {
                    var view = (View)eventTemplate.CreateContent();
                    view.BindingContext = entry;
                    eventsLayout.Children.Add(view);
                }
            }
        }
    }
}
