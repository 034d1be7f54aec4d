/*
 * Fetches the user's appointments and shows them two ways: as calendar events grouped by day and
 * as a list sorted newest first. setData does the fetch, the grouping and the binding, then closes
 * any open popups. It runs from the constructor and again from OnAppearing, so each time the page
 * appears both views are rebuilt from fresh data.
 */
using Xamarin.Plugin.Calendar.Models;
using Rg.Plugins.Popup.Services;
using ZenteTo.Models;
using ZenteTo.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppointmentPage : ContentPage
    {
     
        /// <summary>
        /// Replaced with a new collection on every setData run rather than updated in place.
        /// </summary>
        public EventCollection Events { get; set; }
        ApiServices _apiServices = new ApiServices();
        public ObservableCollection<AppointmentModel> Appointments = new ObservableCollection<AppointmentModel>();
        public AppointmentPage()
        {
            InitializeComponent();
            setData();
        }

        public async void setData()
        {
            // A null result from the service becomes an empty collection, so the grouping and
            // binding below run with zero items.
            Appointments = await _apiServices.GetUserAppointments() ?? new ObservableCollection<AppointmentModel>();
            List<DateTime> appointmentsDays = new List<DateTime>();
            if (Appointments != null && Appointments.Count > 0)
            {
                foreach (var item in Appointments)
                {
                    // Collects distinct calendar days; appointments at 09:00 and 15:00 on one day
                    // give a single entry.
                    if (!appointmentsDays.Contains(item.AppointmentDate.Date))
                    {
                        appointmentsDays.Add(item.AppointmentDate.Date);
                    }
                }


            }
            // With no appointments (or none fetched) the calendar and list are emptied too, and
            // open popups are closed.
            if (appointmentsDays != null)
            {
                // Each day maps to its appointments as EventModel items, which keep the full
                // timestamp and use the service title as the reason.
                Events = new EventCollection();
                if (appointmentsDays != null)
                    foreach (DateTime date in appointmentsDays)
                        Events.Add(
                            date,
                            Appointments
                            .Where(a => a.AppointmentDate.Date == date)
                            .ToList()
                            .Select(a => new EventModel
                            {
                                Date = a.AppointmentDate,
                                Reason = a.MedicalServiceTitle
                            }).ToList()
                       );


                calanderView.Events = Events;
                if (Appointments != null)
                {
                    // Sorted newest first into a new collection, which is then bound as the list's
                    // source.
                    Appointments = new ObservableCollection<AppointmentModel>(Appointments.OrderByDescending(a => a.AppointmentDate));

                    BindableLayout.SetItemsSource(AppointmentsView, Appointments);

                }
                try
                {
                    // Exceptions from closing popups are caught and ignored.
                    await PopupNavigation.Instance.PopAllAsync();
                }
                catch (Exception ex) { }



            }
        }
        protected override async void OnAppearing()
        {
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor(Color.White);
            // setData is async void, so this call returns at its first await and base.OnAppearing
            // runs before the data arrives.
            setData();
            base.OnAppearing();
        }
        private void FlyOutOpener(object sender, EventArgs e)
        {
            Shell.Current.FlyoutIsPresented = true;
        }
    }
}
