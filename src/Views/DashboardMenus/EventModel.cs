/*
 * Plain data holder pairing an optional date with a text reason.
 */
using System;

namespace ZenteTo.Views.DashboardMenus
{
    public class EventModel
    {
        /// <summary>
        /// Nullable, so an event may carry no date.
        /// </summary>
        public DateTime? Date { get; set; }
        public string Reason { get; set; }
    }
}
