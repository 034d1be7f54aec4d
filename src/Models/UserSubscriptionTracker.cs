/*
 * Per-month visit counter for one subscription service within a user subscription, plus audit
 * fields.
 */
using System;

namespace ZenteTo.Models
{
    public class UserSubscriptionTracker : TrackUserSettingOperation
    {
        public int UserSubscriptionTrackerId { get; set; }
        /// <summary>
        /// Start and end are full DateTime values bounding one tracked month.
        /// </summary>
        public DateTime MonthStartDate { get; set; }
        public DateTime MonthEndDate { get; set; }
        public int UserSubscriptionId { get; set; }
        public int SubscriptionServiceId { get; set; }
        /// <summary>
        /// Visited and TotalVisitPerMonth are separate counts set by callers.
        /// </summary>
        public int Visited { get; set; }
        public int TotalVisitPerMonth { get; set; }
    }
}
