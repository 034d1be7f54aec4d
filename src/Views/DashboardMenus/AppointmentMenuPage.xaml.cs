/*
 * Fetches the user's appointments through ApiServices, groups them by calendar day into an
 * EventCollection for calanderView, and binds a newest-first copy to the AppointmentsView layout.
 * setData runs from the constructor and again on every OnAppearing, so the first display loads
 * twice. Each run replaces Events and Appointments rather than adding to them. The remaining
 * handlers open the Shell flyout or pop this page.
 */
using Xamarin.Plugin.Calendar.Models;
using ZenteTo.Models;
using ZenteTo.Services;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ZenteTo.Views.DashboardMenus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppointmentMenuPage : ContentPage
    {

        public EventCollection Events { get; set; }

        ApiServices _apiServices = new ApiServices();
        public ObservableCollection<AppointmentModel> Appointments = new ObservableCollection<AppointmentModel>();
        public AppointmentMenuPage()
        {
            InitializeComponent();
            setData();
        }

        public async void setData()
        {

            // The ?? keeps Appointments non-null, so the later null checks always pass, and an
            // empty result simply gives an empty calendar and list.
            Appointments = await _apiServices.GetUserAppointments() ?? new ObservableCollection<AppointmentModel>();

            List<DateTime> eventDates = new List<DateTime>();

            if (Appointments != null && Appointments.Count > 0)
            {
                foreach (AppointmentModel a in Appointments)
                {
                    // Comparing .Date drops the time of day, so appointments at 9:00 and 14:00 on
                    // the same day add one entry.
                    if (!eventDates.Contains(a.AppointmentDate.Date))
                    {
                        eventDates.Add(a.AppointmentDate.Date);
                    }
                }
            }

            // With no appointments (or none fetched) the calendar and list are emptied too.
            if (eventDates != null)
            {



                Events = new EventCollection();
                if (eventDates != null)
                {
                    foreach (DateTime date in eventDates)
                    {


                        // Each day's appointments are found by scanning the whole collection
                        // again. Each EventModel keeps the full timestamp as Date and the
                        // appointment Name as Reason.
                        var listOfEvents = Appointments.Where(a => a.AppointmentDate.Date == date).ToList();

                        var eventList = new List<EventModel>();
                        foreach (AppointmentModel a in listOfEvents)
                        {
                            eventList.Add(new EventModel
                            {
                                Date = a.AppointmentDate,
                                Reason = a.Name
                            });
                        }


                        // The dates are distinct from the loop above, so every Add uses a new key.
                        Events.Add(date, eventList);
                    }
                }



                calanderView.Events = Events;

                if (Appointments != null)
                {


                    // Sorting builds a new collection, so the field now refers to a different
                    // instance than the fetched one, ordered latest date first.
                    Appointments = new ObservableCollection<AppointmentModel>(Appointments.OrderByDescending(a => a.AppointmentDate));

                    BindableLayout.SetItemsSource(AppointmentsView, Appointments);
                }
                try
                {
                    // Any open popups are closed once loading ends; a failure here is ignored
                    // so the page still shows.
                    await PopupNavigation.Instance.PopAllAsync();
                }
                catch
                {

                }
            }
        }

        protected async override void OnAppearing()
        {
            // The status bar colour is set on every appearance, through the platform service from
            // DependencyService.
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor(Color.White);
            setData();
            base.OnAppearing();
        }

        void FlyOutOpener(System.Object sender, System.EventArgs e)
        {
            Shell.Current.FlyoutIsPresented = true;
        }

        private async void BackClicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
