// Stand-in for the Ical.Net package (the served 5.x has another API and needs a package that is not served;
// ManageMail.cs was written against Ical.Net 4.x). Own code, written from RFC 5545 and the caller.
// This file: one VEVENT (RFC 5545 §3.6.1); only the lines of the VEVENT itself are read, never those of a nested VALARM.
using System;
using System.Collections.Generic;
using Ical.Net.DataTypes;

namespace Ical.Net.CalendarComponents
{
    public class CalendarEvent
    {
        public CalDateTime Start { get; private set; }
        public CalDateTime End { get; private set; }
        public TimeSpan Duration { get; private set; }
        public string Summary { get; private set; }
        public string Location { get; private set; }
        public string Status { get; private set; }
        public string Uid { get; private set; }
        public Organizer Organizer { get; private set; }
        /// <summary>RECURRENCE-ID, or null when the event is not one changed/cancelled occurrence.</summary>
        public CalDateTime RecurrenceId { get; private set; }
        public IList<RecurrencePattern> RecurrenceRules { get; } = new List<RecurrencePattern>();

        internal CalendarEvent(Component c)
        {
            bool hasDuration = false;
            foreach (var l in c.Lines)
            {
                switch (l.Name)
                {
                    case "DTSTART": Start = CalDateTime.From(l); break;
                    case "DTEND": End = CalDateTime.From(l); break;
                    case "DURATION": Duration = ContentReader.ParseDuration(l.Value); hasDuration = true; break;
                    case "SUMMARY": Summary = ContentReader.UnescapeText(l.Value); break;
                    case "LOCATION": Location = ContentReader.UnescapeText(l.Value); break;
                    case "STATUS": Status = l.Value.Trim().ToUpperInvariant(); break;
                    case "UID": Uid = ContentReader.UnescapeText(l.Value); break;
                    case "ORGANIZER": Organizer = Organizer.From(l.Value); break;
                    case "RECURRENCE-ID": RecurrenceId = CalDateTime.From(l); break;
                    case "RRULE": RecurrenceRules.Add(RecurrencePattern.Parse(l.Value)); break;
                }
            }
            if (Start == null) return;
            if (End == null)
            {
                // RFC 5545 §3.6.1: without DTEND/DURATION a DATE event lasts one day, a DATE-TIME event has no length
                if (!hasDuration) Duration = Start.HasTime ? TimeSpan.Zero : TimeSpan.FromDays(1);
                End = Start.Add(Duration);
            }
            else if (!hasDuration)
            {
                Duration = End.Subtract(Start);
            }
        }
    }
}
