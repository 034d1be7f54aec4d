// Stands in for the calendar plugin's EventCollection: the entries of each day, keyed by the date.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Xamarin.Plugin.Calendar.Models
{
    public class EventCollection : Dictionary<DateTime, ICollection>
    {
    }
}
