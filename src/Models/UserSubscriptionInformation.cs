/*
 * Subscription record bundled with its plan, services, payment and trackers, plus ready-made
 * display fields. These include interval text, tracker text, days left, status text and colour,
 * and payment text and flag.
 */
using System.Collections.Generic;

namespace ZenteTo.Models
{
    public class UserSubscriptionInformation
    {
        public UserSubscription userSubscription { get; set; }
        public SubscriptionPlan subscriptionPlan { get; set; }
        /// <summary>
        /// These lists start null and must be assigned before use.
        /// </summary>
        public List<SubscriptionService> SubscriptionServices { get; set; }
        public List<MedicalService> MedicalServices { get; set; }

        public UserSubscriptionPayment userSubscriptionPayment { get; set; }
        public List<UserSubscriptionTracker> userSubscriptionTracker { get; set; }
        public bool TrackerIsVisible { get; set; } = false;
        public string CurrentMonthInterval { get; set; }
        /// <summary>
        /// subscription_services and Tracker_Data are plain strings beside the lists; nothing here
        /// builds them from those lists.
        /// </summary>
        public string subscription_services { get; set; }
        public string Tracker_Data { get; set; }
        /// <summary>
        /// Starts at 0 and TrackerIsVisible at false until callers set them.
        /// </summary>
        public int left_days { get; set; } = 0;
        public string Status { get; set; }
        public string StatusColor { get; set; }
        public string PaymentStatusText { get; set; }
        public bool IsPaymentCompleted { get; set; }
    }
}
