// Stand-in for the Ical.Net package (the served 5.x has another API and needs a package that is not served;
// ManageMail.cs was written against Ical.Net 4.x). Own code, written from RFC 5545 and the caller.
// This file: Calendar (VCALENDAR) and the RRULE frequency enum, in namespace Ical.Net as in 4.x.
using System.Collections.Generic;
using Ical.Net.CalendarComponents;

namespace Ical.Net
{
    public class Calendar
    {
        /// <summary>PRODID of the VCALENDAR (null if absent).</summary>
        public string ProductId { get; private set; }

        /// <summary>The VEVENTs directly inside the VCALENDAR, in file order.</summary>
        public IList<CalendarEvent> Events { get; } = new List<CalendarEvent>();

        /// <summary>Reads the first VCALENDAR of an iCalendar text; null if the text has none.</summary>
        public static Calendar Load(string iCalendarText)
        {
            foreach (var root in ContentReader.Read(iCalendarText))
            {
                if (root.Name != "VCALENDAR") continue;
                var cal = new Calendar();
                var prodId = root.First("PRODID");
                cal.ProductId = prodId == null ? null : ContentReader.UnescapeText(prodId.Value);
                foreach (var child in root.Children)     // VTIMEZONE etc. are skipped; VALARMs stay inside their VEVENT
                    if (child.Name == "VEVENT") cal.Events.Add(new CalendarEvent(child));
                return cal;
            }
            return null;
        }
    }

    public enum FrequencyType
    {
        None, Secondly, Minutely, Hourly, Daily, Weekly, Monthly, Yearly
    }
}
