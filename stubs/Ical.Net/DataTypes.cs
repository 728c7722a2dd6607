// Stand-in for the Ical.Net package (the served 5.x has another API and needs a package that is not served;
// ManageMail.cs was written against Ical.Net 4.x). Own code, written from RFC 5545 and the caller.
// This file: the value types — DATE / DATE-TIME with TZID, RRULE, BYDAY item, ORGANIZER.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ical.Net.DataTypes
{
    /// <summary>A DATE or DATE-TIME value (RFC 5545 §3.3.4/§3.3.5) and its zone.</summary>
    public class CalDateTime
    {
        /// <summary>The wall-clock value as written (Kind Utc for a trailing 'Z', else Unspecified; midnight for a DATE).</summary>
        public DateTime Value { get; private set; }
        /// <summary>The TZID parameter; "UTC" for a 'Z' value; null for a floating time.</summary>
        public string TimeZoneName { get; private set; }
        /// <summary>The date part of Value (as in Ical.Net 4.x).</summary>
        public DateTime Date { get { return Value.Date; } }

        internal bool HasTime { get; private set; }
        internal bool IsUtc { get; private set; }

        internal static CalDateTime From(ContentLine l)
        {
            bool hasTime, isUtc;
            var value = ContentReader.ParseDateTime(l.Value, out hasTime, out isUtc);
            if (string.Equals(l.Param("VALUE"), "DATE", StringComparison.OrdinalIgnoreCase)) { value = value.Date; hasTime = false; }
            var tz = isUtc ? "UTC" : l.Param("TZID");
            if (tz != null && tz.StartsWith("/")) tz = tz.Substring(1);   // "/Europe/Paris" style (globally unique id)
            return new CalDateTime { Value = value, HasTime = hasTime, IsUtc = isUtc, TimeZoneName = tz };
        }

        internal CalDateTime Add(TimeSpan d)
        {
            return new CalDateTime { Value = Value + d, HasTime = HasTime, IsUtc = IsUtc, TimeZoneName = TimeZoneName };
        }

        /// <summary>this - other; same zone: wall-clock difference, different zones: via UTC where the zones are known.</summary>
        internal TimeSpan Subtract(CalDateTime other)
        {
            if (string.Equals(TimeZoneName, other.TimeZoneName, StringComparison.OrdinalIgnoreCase)) return Value - other.Value;
            return ToUtc() - other.ToUtc();
        }

        DateTime ToUtc()
        {
            if (IsUtc || TimeZoneName == null) return Value;
            try
            {
                var zone = TimeZoneInfo.FindSystemTimeZoneById(TimeZoneName);
                return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(Value, DateTimeKind.Unspecified), zone);
            }
            catch (Exception) { return Value; }   // unknown zone name: treat as the same clock
        }
    }

    /// <summary>An RRULE (RFC 5545 §3.3.10), only FREQ, INTERVAL, UNTIL and BYDAY.</summary>
    public class RecurrencePattern
    {
        public FrequencyType Frequency { get; private set; }
        /// <summary>INTERVAL, 1 when absent.</summary>
        public int Interval { get; private set; } = 1;
        /// <summary>UNTIL; DateTime.MinValue (Ticks 0) when absent.</summary>
        public DateTime Until { get; private set; }
        public IList<WeekDay> ByDay { get; } = new List<WeekDay>();

        internal static RecurrencePattern Parse(string value)
        {
            var r = new RecurrencePattern();
            foreach (var part in value.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq < 0) continue;
                var key = part.Substring(0, eq).Trim().ToUpperInvariant();
                var v = part.Substring(eq + 1).Trim();
                switch (key)
                {
                    case "FREQ": r.Frequency = (FrequencyType)Enum.Parse(typeof(FrequencyType), v, true); break;
                    case "INTERVAL": r.Interval = int.Parse(v, CultureInfo.InvariantCulture); break;
                    case "UNTIL":
                        bool hasTime, isUtc;
                        r.Until = ContentReader.ParseDateTime(v, out hasTime, out isUtc);
                        break;
                    case "BYDAY":
                        foreach (var d in v.Split(','))
                            if (d.Trim().Length > 0) r.ByDay.Add(WeekDay.Parse(d.Trim()));
                        break;
                }
            }
            return r;
        }
    }

    /// <summary>One BYDAY item, e.g. MO, 1MO, -1FR.</summary>
    public class WeekDay
    {
        public DayOfWeek DayOfWeek { get; private set; }
        /// <summary>The ordinal before the day (1MO → 1, -1FR → -1); 0 when absent.</summary>
        public int Offset { get; private set; }

        static readonly string[] Codes = { "SU", "MO", "TU", "WE", "TH", "FR", "SA" };   // index = System.DayOfWeek

        internal static WeekDay Parse(string s)
        {
            if (s.Length < 2) throw new FormatException("Bad BYDAY item: " + s);
            int day = Array.IndexOf(Codes, s.Substring(s.Length - 2).ToUpperInvariant());
            if (day < 0) throw new FormatException("Bad BYDAY item: " + s);
            var num = s.Substring(0, s.Length - 2);
            return new WeekDay
            {
                DayOfWeek = (DayOfWeek)day,
                Offset = num.Length == 0 ? 0 : int.Parse(num, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture)
            };
        }
    }

    /// <summary>ORGANIZER (RFC 5545 §3.8.4.3): a CAL-ADDRESS, normally mailto:user@host.</summary>
    public class Organizer
    {
        public Uri Value { get; private set; }

        internal static Organizer From(string value)
        {
            var v = value.Trim();
            if (v.IndexOf(':') < 0) v = "mailto:" + v;      // a bare address
            Uri uri;
            return Uri.TryCreate(v, UriKind.Absolute, out uri) ? new Organizer { Value = uri } : null;
        }
    }
}
