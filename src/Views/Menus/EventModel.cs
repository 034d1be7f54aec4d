/*
 * Plain data holder pairing an optional date with a reason.
 */
using System;

namespace ZenteTo.Views.Menus
{
    public class EventModel
    {
        /// <summary>
        /// Null when no date is set.
        /// </summary>
        public DateTime? Date { get; set; }
        public string Reason { get; set; }
    }
}
