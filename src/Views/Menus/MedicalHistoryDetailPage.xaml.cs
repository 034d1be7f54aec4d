/*
 * Shows one category of a patient's medical history, chosen by an integer record type that the
 * constructor receives along with whichever record lists the caller passes. The constructor stores
 * the lists, sets the title and calls setRecordDates, which makes the matching section visible.
 * For types 0, 1, 2 and 7 it fills the shared RecordDates collection and selects its first entry,
 * and RecordDateSelected then binds the record with the matching id to that section. For types 3
 * to 6 it hides the date list and shows every item of the list at once. Imaging entries can open
 * an attachment link in a browser while a waiting popup is shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZenteTo.Models;
using ZenteTo.Views.Templates;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenteTo.Views.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MedicalHistoryDetailPage : ContentPage
    {
        /// <summary>
        /// Selects the record category: 0 through 7 each map to one section, and the default of -1
        /// matches no branch, so no section is switched on.
        /// </summary>
        private int RecordTypeId = -1;
        /// <summary>
        /// Each list may be null, and only the list that matches RecordTypeId is ever read; the
        /// others are kept but unused.
        /// </summary>
        private List<VitalSign> VitalSigns;
        private List<Assessment> Assessments;
        private List<Plan> Plans;
        private List<LabOrderInformation> LabOrders;
        private List<ImagingOrderInfomation> ImagingOrders;
        private List<Prescription> Prescriptions;
        private List<AppointmentInfo> Appointments;
        private List<MedicalSummary> MedicalSummaries;
        /// <summary>
        /// The order matters: named elements exist only after InitializeComponent, and the lists
        /// must be stored before setRecordDates reads them.
        /// </summary>
        public MedicalHistoryDetailPage(int recordTypeId = -1, List<VitalSign> vitalSigns = null, List<Assessment> assessments = null, List<Plan> plans = null, List<LabOrderInformation> labOrders = null, List<ImagingOrderInfomation> imagingOrders = null, List<Prescription> prescriptions = null, List<AppointmentInfo> appointments = null, List<MedicalSummary> medicalsummaries = null)
        {
            InitializeComponent();
            SetItemTemplates();
            RecordTypeId = recordTypeId;
            setPageTitle(recordTypeId);
            // RecordDates is created by its field initializer, which runs before this body, so the
            // list view is bound to a live, empty collection that later additions update.
            RecordDatesListView.ItemsSource = RecordDates;
            VitalSigns = vitalSigns;
            Assessments = assessments;
            Plans = plans;
            LabOrders = labOrders;
            ImagingOrders = imagingOrders;
            Prescriptions = prescriptions;
            Appointments = appointments;
            MedicalSummaries = medicalsummaries;
            // Runs last because it reads RecordTypeId and the stored lists, and because selecting
            // a date needs the ItemsSource already set above.
            setRecordDates();
        }
        /// <summary>
        /// Maps each record type from 0 to 7 to a title; any other value leaves the label's text
        /// unchanged.
        /// </summary>
        public void setPageTitle(int recordTypeId)
        {
            if (recordTypeId == 0)
            {
                lblTitle.Text = "Vital Sign Records";
            }
            else if (recordTypeId == 1)
            {
                lblTitle.Text = "Assessment Records";
            }
            else if (recordTypeId == 2)
            {
                lblTitle.Text = "Plan Records";
            }
            else if (recordTypeId == 3)
            {
                lblTitle.Text = "Laboratory Records";
            }
            else if (recordTypeId == 4)
            {
                lblTitle.Text = "Imaging Records";
            }
            else if (recordTypeId == 5)
            {
                lblTitle.Text = "Prescription Records";
            }
            else if (recordTypeId == 6)
            {
                lblTitle.Text = "Appointment Records";
            }
            else if (recordTypeId == 7)
            {
                lblTitle.Text = "Medical Summary";
            }
        }
        /// <summary>
        /// For each type, makes its section visible and then either fills the date list or shows an
        /// empty-state label. Calling it again appends the same dates a second time, because
        /// RecordDates is never cleared here.
        /// </summary>
        public void setRecordDates()
        {
            //set record dates
            if(RecordTypeId == 0)
            {   //vitalsigns
                VitalSignLayout.IsVisible = true;
                if (VitalSigns != null && VitalSigns.Count > 0)
                {
                    foreach (var VitalSign in VitalSigns)
                    {
                        // Each record becomes one date entry that keeps its id, so a selected date
                        // can be traced back to the record. Entries appear in the order of the
                        // list.
                        RecordDates.Add(new RecordDate()
                        {
                            RecordId = VitalSign.VitalSignId,
                            DateCreated = VitalSign.DateCreated
                        });
                    }
                    // Indexing [0] is valid only because this branch requires a non-empty list.
                    // Selecting the first date shows that record without a tap from the user.
                    RecordDatesListView.SelectedItem = RecordDates[0];
                }
                else
                {
                    // On a null or empty list the section layout stays visible so that its "no
                    // records" label can show, while the date list and the record frame are
                    // hidden.
                    RecordDatesLayout.IsVisible = false;
                    VitalSignFrame.IsVisible = false;
                    lblNoVitalSigns.IsVisible = true;
                }
            }
            else if(RecordTypeId == 1)
            {   //Assessments
                AssessmentLayout.IsVisible = true;
                if (Assessments != null && Assessments.Count > 0)
                {
                    foreach(var Assessment in Assessments)
                    {
                        RecordDates.Add(new RecordDate()
                        {
                            RecordId = Assessment.AssessmentId,
                            DateCreated = Assessment.DateCreated
                        });
                    }
                    RecordDatesListView.SelectedItem = RecordDates[0];
                }
                else
                {
                    RecordDatesLayout.IsVisible = false;
                    AssessmentFrame.IsVisible = false;
                    lblNoAssessment.IsVisible = true;
                }
            }
            else if(RecordTypeId == 2)
            {   //Plans
                PlanLayout.IsVisible = true;
                if (Plans != null && Plans.Count > 0)
                {
                    foreach (var Plan in Plans)
                    {
                        RecordDates.Add(new RecordDate()
                        {
                            RecordId = Plan.PlanId,
                            DateCreated = Plan.DateCreated
                        });
                    }
                    RecordDatesListView.SelectedItem = RecordDates[0];
                }
                else
                {
                    RecordDatesLayout.IsVisible = false;
                    PlanFrame.IsVisible = false;
                    lblNoPlan.IsVisible = true;
                }
            }
            else if(RecordTypeId == 3)
            {   //Lab Orders
                LabOrdersLayout.IsVisible = true;
                // Orders are not picked by date. The date list is hidden and the whole list is
                // shown at once.
                RecordDatesLayout.IsVisible = false;
                if(LabOrders != null && LabOrders.Count > 0)
                {
                    // BindableLayout creates one child view per lab order inside OrderedLabs,
                    // using whatever item template that layout has.
                    BindableLayout.SetItemsSource(OrderedLabs, LabOrders);
                }
                else
                {
                    // Only the label is shown; OrderedLabs keeps no items source, so it renders
                    // nothing.
                    lblNoLabOrders.IsVisible = true;
                }
            }
            else if(RecordTypeId == 4)
            {   //Imaging Orders
                ImagingOrderLayout.IsVisible = true;
                RecordDatesLayout.IsVisible = false;
                if (ImagingOrders != null && ImagingOrders.Count > 0)
                {
                    BindableLayout.SetItemsSource(OrderedImages, ImagingOrders);
                }
                else
                {
                    lblNoImagingOrders.IsVisible = true;
                }
            }
            else if(RecordTypeId == 5)
            {   //Prescriptions
                PrescriptionLayout.IsVisible = true;
                RecordDatesLayout.IsVisible = false;
                if (Prescriptions != null && Prescriptions.Count > 0 )
                {
                    BindableLayout.SetItemsSource(PrescriptionListView, Prescriptions);
                }
                else
                {
                    lblNoPrescription.IsVisible = true;
                }
            }
            else if(RecordTypeId == 6)
            {   //Appointment
                AppointmentLayout.IsVisible = true;
                RecordDatesLayout.IsVisible = false;
                if(Appointments != null && Appointments.Count > 0)
                {
                    BindableLayout.SetItemsSource(AppointmentsView, Appointments);
                }
                else
                {
                    lblNoAppointment.IsVisible = true;
                }

            }
            else if (RecordTypeId == 7)
            {   //Medical Summary
                // Medical summaries follow the same date-list pattern as types 0 to 2, not the
                // list pattern used for orders.
                MedicalSummaryLayout.IsVisible = true;
                if (MedicalSummaries != null && MedicalSummaries.Count > 0)
                {
                    foreach (var MedicalSummary in MedicalSummaries)
                    {
                        RecordDates.Add(new RecordDate()
                        {
                            RecordId = MedicalSummary.MedicalSummaryId,
                            DateCreated = MedicalSummary.DateCreated
                        });
                    }
                    RecordDatesListView.SelectedItem = RecordDates[0];
                }
                else
                {
                    RecordDatesLayout.IsVisible = false;
                    MedicalSummaryFrame.IsVisible = false;
                    lblNoMedicalSummary.IsVisible = true;
                }
            }
        }
        /// <summary>
        /// Returns to the previous page on the navigation stack.
        /// </summary>
        private async void BackButtonClicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Shared by setRecordDates, which fills it, and the list view, which shows it. Each entry
        /// holds a record id and its creation date.
        /// </summary>
        ObservableCollection<RecordDate> RecordDates = new ObservableCollection<RecordDate>();

        /// <summary>
        /// Handles a change of date selection. When the selection is cleared, FirstOrDefault yields
        /// null and nothing is rebound. The branch is chosen by RecordTypeId, and setRecordDates
        /// adds no dates for types 3 to 6.
        /// </summary>
        private void RecordDateSelected(System.Object sender, Xamarin.Forms.SelectionChangedEventArgs e)
        {
            var selectedRecordDate = e.CurrentSelection.FirstOrDefault() as RecordDate;
            if (selectedRecordDate != null)
            {
                if (RecordTypeId == 0 && VitalSigns != null)
                {
                    // Looks the record up by id. If ids repeat, the first match in list order is
                    // used, and an id with no match leaves the previous binding in place.
                    var VitalSign = VitalSigns.FirstOrDefault(v => v.VitalSignId == selectedRecordDate.RecordId);
                    if(VitalSign != null)
                    {
                        // BMI is recomputed on every selection from the stored height and weight
                        // and written onto the record itself. For example, height 1.75 and weight
                        // 70 give 22.86.
                        VitalSign.BMI = getBMI(VitalSign.Height, VitalSign.Weight);
                        // BMI is set before the record becomes the binding context, so the
                        // bindings read the new value when they first resolve.
                        VitalSignLayout.BindingContext = VitalSign;
                    }
                }
                else if (RecordTypeId == 1 && Assessments != null)
                {
                    var Assessment = Assessments.FirstOrDefault(v => v.AssessmentId == selectedRecordDate.RecordId);
                    if (Assessment != null)
                    {
                        AssessmentLayout.BindingContext = Assessment;
                    }
                }
                else if (RecordTypeId == 2 && Plans != null)
                {
                    var Plan = Plans.FirstOrDefault(v => v.PlanId == selectedRecordDate.RecordId);
                    if (Plan != null)
                    {
                        PlanLayout.BindingContext = Plan;
                    }
                }
                else if (RecordTypeId == 3 && LabOrders != null)
                {
                    var LabOrder = LabOrders.FirstOrDefault(l => l.LaboratoryRequestId == selectedRecordDate.RecordId);
                    if (LabOrder != null)
                    {
                        LabOrdersLayout.BindingContext = LabOrder;
                    }
                }
                else if (RecordTypeId == 4 && ImagingOrders != null)
                {
                    var ImagingOrder = ImagingOrders.FirstOrDefault(l => l.ImagingRequestId == selectedRecordDate.RecordId);
                    if (ImagingOrder != null)
                    {
                        ImagingOrderLayout.BindingContext = ImagingOrder;
                    }
                }
                else if (RecordTypeId == 5 && Prescriptions != null)
                {
                    var Prescription = Prescriptions.FirstOrDefault(l => l.PrescriptionId == selectedRecordDate.RecordId);
                    if (Prescription != null)
                    {
                        PrescriptionLayout.BindingContext = Prescription;
                    }
                }
                else if (RecordTypeId == 6 && Appointments != null)
                {
                    var Appointment = Appointments.FirstOrDefault(l => l.AppointmentId == selectedRecordDate.RecordId);
                    if (Appointment != null)
                    {
                        AppointmentLayout.BindingContext = Appointment;
                    }
                }
                else if(RecordTypeId == 7 && MedicalSummaries != null)
                {
                    var MedicalSummary = MedicalSummaries.FirstOrDefault(v => v.MedicalSummaryId == selectedRecordDate.RecordId);
                    if (MedicalSummary != null)
                    {
                        MedicalSummaryLayout.BindingContext = MedicalSummary;
                    }
                }
            }

        }

        /// <summary>
        /// Returns weight divided by height squared, rounded to two decimals. A height of 1.6 and
        /// weight of 64 give 64 / 2.56 = 25. Any error yields 0, the same value used for a missing
        /// height.
        /// </summary>
        private double getBMI(double height, double weight)
        {
            try
            {
                // A height of zero or below would divide by zero or give a meaningless value, so
                // it returns 0.
                if (height <= 0)
                {
                    return 0;
                }
                var bmi = weight / (height * height);
                // Math.Round with no mode rounds halves to the nearest even digit.
                return Math.Round(bmi, 2);
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Reads the imaging order from the CommandParameter of the first gesture recognizer on the
        /// tapped StackLayout, then opens its attachment link. If the sender or that recognizer has
        /// another type, the cast throws and the outer catch shows the download failure alert. A
        /// null order or an empty link does nothing except close the popup.
        /// </summary>
        private async void DownloadFile(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Shown without animation before any work, so the user sees it during the browser
                // launch.
                await PopupNavigation.PushAsync(new WaitingPopup("Downloading file ..."), false);
                
                ImagingOrderInfomation ImagingOrderInfomation = ((TapGestureRecognizer)((StackLayout)sender).GestureRecognizers[0]).CommandParameter as ImagingOrderInfomation;
                if (ImagingOrderInfomation != null)
                {
                    if (!string.IsNullOrEmpty(ImagingOrderInfomation.AttachmentLink))
                    {
                        try
                        {
                            // The system-preferred launch mode lets the platform choose its own
                            // browser view over an external app.
                            await Browser.OpenAsync(ImagingOrderInfomation.AttachmentLink, BrowserLaunchMode.SystemPreferred);
                        }
                        catch (Exception)
                        {
                            // Browser failures get their own message here, so they never reach the
                            // outer download failure alert.
                            await DisplayAlert("", "An unexpected error occured. No browser may be installed on the device.", "Ok");
                        }
                    }
                }
            }
            catch
            {
                await DisplayAlert("", "Downloading file fialed. Please try again.", "Ok");
            }
            try
            {
                // Runs on every path, success or failure, to remove the waiting popup. Its errors
                // are swallowed so that nothing escapes this async void handler. PopAllAsync
                // removes every open popup, not only the one pushed here.
                await PopupNavigation.PopAllAsync();
            }catch { }
        }
    }
}
