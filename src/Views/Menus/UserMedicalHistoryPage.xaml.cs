/*
 * Shows a list of medical-history visits for either a patient or a family member, and a row of
 * record-type tiles with entry counts for whichever visit is selected. The constructor builds
 * zero-count tiles and starts setData without awaiting it. setData fetches the visits, switches
 * between the empty and content layouts, and then selects the first visit. OnDateSelected is
 * written as the selection handler: it refills the eight per-visit record lists and rebuilds the
 * tiles so their counts change. RecordTypeSelected hands the list that matches a tile's Id to a
 * detail page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using ZenteTo.Models;
using ZenteTo.Helper;
using ZenteTo.Views.Templates;
using ZenteTo.Services;
using System.Collections.ObjectModel;

namespace ZenteTo.Views.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserMedicalHistoryPage : ContentPage
    {
        private IDownloader downloader = DependencyService.Get<IDownloader>();
        private ApiServices _apiServices = new ApiServices();
        /// <summary>
        /// setData replaces this field with the collection the API returns, so it binds that
        /// instance to the visit list only after the replacement.
        /// </summary>
        public ObservableCollection<MedicalHistory> MedicalHistories = new ObservableCollection<MedicalHistory>();
        /// <summary>
        /// The constructor binds this instance once, so PopulateRecordTypes clears and refills it
        /// instead of creating a new collection.
        /// </summary>
        public ObservableCollection<RecordType> RecordTypes = new ObservableCollection<RecordType>();

        /// <summary>
        /// These lists hold the records of the visit currently selected. They start empty, so the
        /// first tiles show a count of 0, and OnDateSelected replaces each of them on every
        /// selection.
        /// </summary>
        private List<VitalSign> VitalSigns = new List<VitalSign>();
        private List<Assessment> Assessments = new List<Assessment>();
        private List<Plan> Plans = new List<Plan>();
        private List<MedicalSummary> MedicalSummaries = new List<MedicalSummary>();
        private List<LabOrderInformation> LabOrders = new List<LabOrderInformation>();
        private List<ImagingOrderInfomation> ImagingOrders = new List<ImagingOrderInfomation>();
        private List<Prescription> Prescriptions = new List<Prescription>();
        private List<AppointmentInfo> Appointments = new List<AppointmentInfo>();

        private string _patientId;
        private int _familyMemberId;

        /// <summary>
        /// A value of -1 for familyMemberId means no family member. If neither id is given, setData
        /// makes no request, MedicalHistories stays empty, and the no-records layout is shown.
        /// </summary>
        public UserMedicalHistoryPage(string patientId = null, int familyMemberId = -1, string fullName = null)
        {
            InitializeComponent();

            if (fullName != null)
            {
                lblTitle.Text = fullName + " Medical Records";
            }

            // The tiles are built before loading starts, so they appear at once with zero counts.
            PopulateRecordTypes();
            // setData is async void and is not awaited, so the constructor returns and the page
            // can appear before the visit list has loaded.
            setData(patientId, familyMemberId);
            listRecordTypes.ItemsSource = RecordTypes;
        }

        protected override async void OnAppearing()
        {
            // This runs on every appearance, so the status bar turns white again after returning
            // from a detail page.
            DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor(Color.White);

            base.OnAppearing();
        }

        /// <summary>
        /// Shows a waiting popup, loads the visits, sets which layout is visible, removes the
        /// popup, and only then selects the first visit.
        /// </summary>
        public async void setData(string patientId, int familyMemberId)
        {
            await PopupNavigation.Instance.PushAsync(new Views.Templates.WaitingPopup("Loading data ..."));
            //get medical history from selected user based on patient or family member id
            if (patientId != null)
            {
                // patientId takes precedence. For example, a call with patientId "A" and
                // familyMemberId 5 loads only the patient's history.
                MedicalHistories = await _apiServices.RetriveUserMedicalHistories(patientId);
            }
            else if (familyMemberId != -1)
            {
                MedicalHistories = await _apiServices.RetriveFMMedicalHistories(familyMemberId);
            }
           

            //set no records and content display to true or false based on possible outcomes
            if (MedicalHistories != null)
            {
                if (MedicalHistories.Count != 0)
                {
                    NoRecords.IsVisible = false;
                    ContentLayout.IsVisible = true;

                    MedicalHistoryView.ItemsSource = MedicalHistories;
                }
                else
                {
                    NoRecords.IsVisible = true;
                    ContentLayout.IsVisible = false;
                }
            }
            else
            {
                NoRecords.IsVisible = true;
                ContentLayout.IsVisible = false;
            }

            try
            {
                // The popups are removed before the first visit is selected, so the popup that
                // OnDateSelected pushes for that selection is not swept away here.
                await PopupNavigation.Instance.PopAllAsync();
                
            }
            catch
            {
                //ignore this may because no loading request is present
            }


            if (MedicalHistories != null)
            {
                //display latest medical history information data upon page redirection
                if (MedicalHistories.Count != 0)
                {
                    // Index 0 is treated as the latest visit. Setting SelectedItem is what starts
                    // loading its records through the selection handler.
                    MedicalHistoryView.SelectedItem = MedicalHistories[0];
                }
            }
        }

        /// <summary>
        /// Each tile's Id, 0 through 7, must match a branch in RecordTypeSelected and the first
        /// argument passed to MedicalHistoryDetailPage there. Counts are read from whichever lists
        /// are loaded when this runs.
        /// </summary>
        public void PopulateRecordTypes()
        {
            RecordTypes.Clear();

            RecordTypes.Add(new RecordType()
            {
                Id = 0,
                Title = "Vital Sign",
                Icon = "signs_gray.png",
                EntryCount = VitalSigns.Count()
            });

            RecordTypes.Add(new RecordType()
            {
                Id = 1,
                Title = "Assessment",
                Icon = "checklist_gray.png",
                EntryCount = Assessments.Count()
            });

            RecordTypes.Add(new RecordType()
            {
                Id = 2,
                Title = "Plan",
                Icon = "checklist_gray.png",
                EntryCount = Plans.Count()
            });

            RecordTypes.Add(new RecordType()
            {
                Id = 3,
                Title = "Laboratory",
                Icon = "order_gray.png",
                EntryCount = LabOrders.Count()
            });

            RecordTypes.Add(new RecordType()
            {
                Id = 4,
                Title = "Imaging",
                Icon = "order2_gray.png",
                EntryCount = ImagingOrders.Count()
            });

            RecordTypes.Add(new RecordType()
            {
                Id = 5,
                Title = "Prescriptions",
                Icon = "prescription_gray.png",
                EntryCount = Prescriptions.Count()
            });

            RecordTypes.Add(new RecordType()
            {
                Id = 6,
                Title = "Appointments",
                Icon = "appointment_gray.png",
                EntryCount = Appointments.Count()
            });

            RecordTypes.Add(new RecordType()
            {
                Id = 7,
                Title = "Medical Summary",
                Icon = "summary.png",
                EntryCount = MedicalSummaries.Count()
            });
        }

        // function triggered when a date is selected, retrieve and identifies the records available
        private async void OnDateSelected(object sender, SelectionChangedEventArgs e)
        {
            // Only the first selected item is used. When the selection is cleared, the cast yields
            // null and nothing is reloaded.
            MedicalHistory selectedMH = e.CurrentSelection.FirstOrDefault() as MedicalHistory;

            if (selectedMH != null)
            {
                await PopupNavigation.Instance.PushAsync(new WaitingPopup("Loading Medical Record ..."));

                // The label is cleared when no name comes back, so the previous visit's HCP does
                // not stay on screen.
                string checkedBy = await _apiServices.GetMedicalHistoryHCPName(selectedMH.MedicalHistoryId);

                if(checkedBy != null)
                {
                    CheckedBy.Text = "Assigned HCP: " + checkedBy;
                }
                else
                {
                    CheckedBy.Text = "";
                }

                // Each list is requested in turn and awaited before the next request, so the tiles
                // keep the old counts until all eight have arrived.
                VitalSigns = await _apiServices.RetrieveVitalSign(selectedMH.MedicalHistoryId);
                Assessments = await _apiServices.RetrieveAssessments(selectedMH.MedicalHistoryId);
                Plans = await _apiServices.RetrievePlans(selectedMH.MedicalHistoryId);
                MedicalSummaries = await _apiServices.RetrieveMedicalSummaries(selectedMH.MedicalHistoryId);

                LabOrders = await _apiServices.RetrieveLaboratoryOrderRequests(selectedMH.MedicalHistoryId);
                ImagingOrders = await _apiServices.RetrieveImagingOrderRequests(selectedMH.MedicalHistoryId);
                Prescriptions = await _apiServices.RetrievePrescriptions(selectedMH.MedicalHistoryId);

                Appointments = await _apiServices.GetAppointmentInfos(selectedMH.MedicalHistoryId);

                if(Prescriptions != null)
                {
                    if(Prescriptions.Count > 0)
                    {
                        //add count to display per page
                        int count = 1;

                        foreach(Prescription pre in Prescriptions)
                        {
                            pre.Count = count;

                            count++;
                        }
                    }
                }                

                // Rebuilding the tiles is what shows the new visit's counts, because the
                // collection was bound once in the constructor.
                PopulateRecordTypes();

                try
                {
                    await PopupNavigation.Instance.PopAllAsync();
                    
                }
                catch (Exception ex)
                {
                    //ignore this may because no loading popup is present
                }
            }
        }

        private async void BackButtonClicked(object sender, EventArgs e)
        {
            // Returns to the previous page on the navigation stack.
            await Navigation.PopAsync();
        }

        // function triggered to redirect to page accessing record details
        private async void RecordTypeSelected(object sender, EventArgs e)
        {
            // The tapped tile's BindingContext is the RecordType that PopulateRecordTypes created
            // for it.
            var record = (sender as Frame).BindingContext as RecordType;
            if (record != null)
            {
                // A page with mode -1 and no lists is what gets pushed if the Id matches none of
                // the branches below.
                MedicalHistoryDetailPage pg = new MedicalHistoryDetailPage(-1, null, null, null, null, null, null, null, null);

                if (record.Id == 0)
                {
                    // The detail page takes one list per record type by position. For example, Id
                    // 0 passes VitalSigns as the second argument and null for all the others.
                    pg = new MedicalHistoryDetailPage(0, VitalSigns, null, null,null, null, null, null, null);
                }

                if (record.Id == 1)
                {
                    pg = new MedicalHistoryDetailPage(1, null, Assessments, null,null, null, null, null, null);
                }

                if (record.Id == 2)
                {
                    pg = new MedicalHistoryDetailPage(2, null, null, Plans, null, null, null, null, null);
                }

                if (record.Id == 3)
                {
                    pg = new MedicalHistoryDetailPage(3, null, null, null, LabOrders, null, null, null, null);
                }

                if (record.Id == 4)
                {
                    pg = new MedicalHistoryDetailPage(4, null, null, null, null, ImagingOrders, null, null, null);
                }

                if (record.Id == 5)
                {
                    pg = new MedicalHistoryDetailPage(5, null, null, null, null, null, Prescriptions, null, null);
                }

                if (record.Id == 6)
                {
                    pg = new MedicalHistoryDetailPage(6, null, null, null, null, null, null, Appointments, null);
                }

                if (record.Id == 7)
                {
                    pg = new MedicalHistoryDetailPage(7, null, null, null, null, null, null, null, MedicalSummaries);
                }

                // The lists passed here are the ones loaded for the most recent selection. If no
                // visit has been selected yet, they are still the initial empty lists.
                await Navigation.PushAsync(pg);
            }
        }
    }
}
