using System;
using System.Collections.Generic;
using System.Globalization;

namespace Portal.Models
{
    /// <summary>
    /// A meeting invitation read from the mailbox.
    /// </summary>
    public class Invitation
    {
        public Invitation()
        {
            Organizer = new List<MailAddress>();
            EmailReception = new List<MailAddress>();
            RecurrenceRule = new RecurrenceRule();
        }

        public List<MailAddress> Organizer { get; set; }
        public List<MailAddress> EmailReception { get; set; }
        public DateTime MailDate { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int Duration { get; set; }
        public string Location { get; set; }
        public string Status { get; set; }
        public string UniqueID { get; set; }
        public string originalTimeZone { get; set; }
        public string Subject { get; set; }
        public string TimeZone { get; set; }
        public bool IsOccuranceCanceled { get; set; }
        public bool IsCanceled { get; set; }
        public bool IsRecurring { get; set; }
        public DateTime CanceledOccuranceStartDate { get; set; }
        public RecurrenceRule RecurrenceRule { get; set; }
    }

    public class RecurrenceRule
    {
        public string Frequancy { get; set; }
        public int Interval { get; set; }
        public DateTime? UntilDate { get; set; }
        public string ByDay { get; set; }
    }

    public class MailAddress
    {
        public string Address { get; set; }
        public string Name { get; set; }
        public string DisplayName { get { return Name; } }
    }

    public class CampaginTotalResult
    {
        public global::Models.Meeting Meeting { get; set; }
        public int SubmittedParticpant { get; set; }
        public decimal MeetingCompletion { get; set; }
        public bool IsAllSubmitted { get; set; }
        public List<global::Models.Participate> TotalParticpant { get; set; }
        public int TotalParticipates { get; set; }
        public List<global::Models.MeetingUser> ScoresParticpant { get; set; }
    }

    public class CampaginResult
    {
        public int id { get; set; }
        public string MessageId { get; set; }
    }

    /// <summary>
    /// The ActiveCampaign e-mail campaigns of a meeting. The service is not reached from this site.
    /// </summary>
    public class ManageActiveCampagin
    {
        public CampaginResult BuildCampagin(global::Models.Meeting meeting, List<global::Models.Participate> participates)
        {
            throw new NotSupportedException("ActiveCampaign is not reached from this site.");
        }
    }

    public static class DateExtentions
    {
        /// <summary>
        /// The date as it reads on a 12-hour clock, to the second.
        /// </summary>
        public static DateTime To12Datetime(this DateTime date)
        {
            return DateTime.ParseExact(date.ToString("yyyy-MM-dd hh:mm:ss tt", CultureInfo.InvariantCulture), "yyyy-MM-dd hh:mm:ss tt", CultureInfo.InvariantCulture);
        }
    }
}
