/*
 * Carries one medical service's display data (id, text, fee, flags and strings) as plain settable
 * auto-properties, with no logic, defaults beyond the language's, or validation.
 */
namespace ZenteTo.Views.Services
{
    public class ServiceInformation
    {
        public int MedicalServiceId { get; set; }

        public string Logo { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public decimal ServiceFee { get; set; }

        public bool SubscribeEnabled { get; set; }

        public bool DayLeftEnabled { get; set; }

        public string SubscriptionDayLeft { get; set; }

        /// <summary>
        /// The only member typed from Xamarin.Forms, which ties this class to that library.
        /// </summary>
        public Xamarin.Forms.TextDecorations TextDecoration { get; set; }

        public bool IsServiceSubscribed { get; set; }

        public string CurrentMonthInterval { get; set; }

        public string TrackerStatus { get; set; }

    }
}
