/*
 * Shows a popup where the user picks a day, month and year from three lists and reports the result
 * as text. Tapping a label in any list greys that list's previously tapped label and marks the new
 * one dark green. It then stores the label's text and rebuilds the preview through setDay. Confirm
 * and cancel both send on the "bd" MessagingCenter key, confirm with the preview text and cancel
 * with null, and then pop every popup. The stored strings start at today's day, short month name
 * and year, so the preview is valid before any tap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DateSelector : Rg.Plugins.Popup.Pages.PopupPage
    {
        Label lastMonthLabel;
        Label lastDayLabel;
        Label lastYearLabel;
        string selectedDay = DateTime.Now.Day.ToString();
        string selectedMonth = DateTime.Now.ToString("MMM", System.Globalization.CultureInfo.InvariantCulture);
        string selectedYear = DateTime.Now.Year.ToString();
        /// <summary>
        /// Static and read once for the type; Years uses it so that for a Year of Y the list runs
        /// from Y-99 to Y.
        /// </summary>
        static int Year = DateTime.Now.Year;
        /// <summary>
        /// Two-digit strings "01" to "31"; setDay parses them back, so the padding only changes
        /// what is displayed.
        /// </summary>
        string[] Days = Enumerable.Range(1, 31).Select(n => n.ToString("00")).ToArray();

        int[] Years = Enumerable.Range(Year - 99, 100).ToArray();
        /// <summary>
        /// Order matters because setDay turns a name's index plus one into the month number, so
        /// "Mar" is month 3; the invariant-culture "MMM" default matches these names.
        /// </summary>
        List<String> Months = new List<string>() { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };

        public DateSelector()
        {
            InitializeComponent();
            listDays.ItemsSource = Days;
            listMonths.ItemsSource = Months;
            listYears.ItemsSource = Years;
            // Selects the last entry, the newest year.
            listYears.SelectedItem = Years[Years.Count() - 1];


            // Draws the preview from the defaults so it is filled before any tap.
            setDay();

        }

        public void setDay()
        {
            // Produces text like "Mar 05 2024". This exact string is what DateConfirmed sends. A
            // day past the month's end (Feb 31) is shown as the month's last day (Feb 28).
            int monthDays = DateTime.DaysInMonth(int.Parse(selectedYear), Months.IndexOf(selectedMonth) + 1);
            string day = int.Parse(selectedDay) > monthDays ? monthDays.ToString() : selectedDay;
            this.lblSelectedDay.Text = selectedMonth + " " + day + " " + selectedYear;
        }

        private void OnSelectedDay(object sender, ItemTappedEventArgs e)
        {
        }

        private void OnSelectedMonth(object sender, ItemTappedEventArgs e)
        {
        }

        private void Month_Selected(object sender, EventArgs e)
        {
            // Null only until the first month tap.
            if (lastMonthLabel != null)
            {
                lastMonthLabel.TextColor = Xamarin.Forms.Color.Gray;
            }

            var label = sender as Label;
            label.TextColor = Xamarin.Forms.Color.DarkGreen;
            this.lastMonthLabel = label;

            // setDay looks this text up in Months, so it must match one of those names.
            this.selectedMonth = label.Text;
            setDay();

        }
        private void Day_Selected(object sender, EventArgs e)
        {
            if (lastDayLabel != null)
            {
                lastDayLabel.TextColor = Xamarin.Forms.Color.Gray;
            }

            var label = sender as Label;
            label.TextColor = Xamarin.Forms.Color.DarkGreen;
            this.lastDayLabel = label;
            this.selectedDay = label.Text;
            setDay();

        }

        private void Year_Selected(object sender, EventArgs e)
        {
            if (lastYearLabel != null)
            {
                lastYearLabel.TextColor = Xamarin.Forms.Color.Gray;
            }

            var label = sender as Label;
            label.TextColor = Xamarin.Forms.Color.DarkGreen;
            this.lastYearLabel = label;
            // setDay parses this text as an integer year.
            this.selectedYear = label.Text;
            setDay();

        }

        /// <summary>
        /// Keeps the chosen item centred without animation.
        /// </summary>
        private void YearSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).ScrollTo(e.SelectedItem, ScrollToPosition.Center, false);
        }

        private void DaySelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).ScrollTo(e.SelectedItem, ScrollToPosition.Center, false);
        }

        private async void DateConfirmed(object sender, EventArgs e)
        {
            MessagingCenter.Send<DateSelector, string>(this, "bd", this.lblSelectedDay.Text);
            // Pops all popups on the stack, not only this one.
            await PopupNavigation.PopAllAsync();



        }
        private async void CancelDateSelecion(object sender, EventArgs e)
        {
            // Subscribers on "bd" receive null here instead of a date string.
            MessagingCenter.Send<DateSelector, string>(this, "bd", null);
            await PopupNavigation.PopAllAsync();


        }
    }
}
