using System;

namespace ZenteTo.Models
{
    /// <summary>
    /// One appointment with its display texts: Date is the day of the month, MonthName its month.
    /// </summary>
    public class AppointmentModel
    {
        public DateTime AppointmentDate { get; set; }
        public string Name { get; set; }
        public string MedicalServiceTitle { get; set; }
        public string AdditionalInformation { get; set; }
        public string FamilyMemberName { get; set; }
        public string HCPName { get; set; }
        public string Reason { get; set; }
        public string Date { get; set; }
        public string MonthName { get; set; }
        public string Time { get; set; }
        public string StartTimeString { get; set; }
        public string EndTimeString { get; set; }
        public string StatusColor { get; set; }
    }
}
