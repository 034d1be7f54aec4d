/*
 * Loads medical histories for a patient or a family member and exposes them, with a no-records
 * text and a visibility flag, for binding. The constructor starts setData without awaiting it, so
 * the object is returned while loading still runs. A waiting popup is shown first and all popups
 * are cleared at the end.
 */
using ZenteTo.Models;
using ZenteTo.Services;
using ZenteTo.Views.Templates;
using Rg.Plugins.Popup.Services;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace ZenteTo.ViewModels
{
    public class UserMedicalHistoryViewModel:BindableObject
    {
        public ObservableCollection<Prescription> Prescriptions
        {
            get => prescriptions;
            set
            {
                // Reference comparison: assigning the same instance raises no notification, and
                // items added to the collection never pass through this setter.
                if (value == prescriptions)
                    return;
                prescriptions = value;
                OnPropertyChanged(nameof(Prescriptions));
            }
        }
        public ObservableCollection<MedicalHistory> MedicalHistories
        {
            get => medicalHistories;
            set
            {
                if (value == medicalHistories)
                    return;
                medicalHistories = value;
                OnPropertyChanged(nameof(MedicalHistories));
            }
        }

        private string noMedicalRecord = "";
        public string NoMedicalRecord
        {
            get => noMedicalRecord;
            set
            {
                noMedicalRecord = value;
                OnPropertyChanged(nameof(NoMedicalRecord));
            }
        }

        private bool contentLayoutVisibilility;
        public bool ContentLayoutVisibilility
        {
            get => contentLayoutVisibilility;
            set
            {
                contentLayoutVisibilility = value;
                OnPropertyChanged(nameof(ContentLayoutVisibilility));
            }
        }

        private ApiServices _apiServices = new ApiServices();
        public ObservableCollection<MedicalHistory> medicalHistories = new ObservableCollection<MedicalHistory>();
        public ObservableCollection<Prescription> prescriptions = new ObservableCollection<Prescription>();

        /// <summary>
        /// Null and -1 mean no source was given; if both are set, patientId wins.
        /// </summary>
        public UserMedicalHistoryViewModel(string patientId = null, int familyMemberId = -1) {

            setData(patientId, familyMemberId);
        }

        public async void setData(string patientId, int familyMemberId) {
            await PopupNavigation.Instance.PushAsync(new WaitingPopup("Loading data ..."));
            if (patientId != null)
            {
                MedicalHistories = await _apiServices.RetriveUserMedicalHistories(patientId);
            }
            else if (familyMemberId != -1)
            {
                MedicalHistories = await _apiServices.RetriveFMMedicalHistories(familyMemberId);
            }

            // Reads the field the setter just updated: a null or empty result shows the no-records
            // text, and with no id given the initial empty collection also ends here.
            if (medicalHistories != null && medicalHistories.Count > 0)
            {
                ContentLayoutVisibilility = true;
            }
            else
            {
                NoMedicalRecord = "No Medical records yet!";
            }
            // Any failure while closing the popups is caught and dropped, so it does not escape
            // this async void method.
            try
            {
                await PopupNavigation.Instance.PopAllAsync();
            }
            catch
            {
            }
        }
    }
}
