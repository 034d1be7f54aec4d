namespace ZenteTo.Models
{
    /// <summary>
    /// An appointment in a health record, with its card texts; Date is the day of the month.
    /// </summary>
    public class AppointmentInfo
    {
        public int AppointmentId { get; set; }
        public string HCPName { get; set; }
        public string Reason { get; set; }
        public string Date { get; set; }
        public string MonthName { get; set; }
        public string Time { get; set; }
        public string StatusColor { get; set; }
    }
}
