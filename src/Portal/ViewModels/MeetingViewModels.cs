/*
 * Shapes meeting and participant data for display. MeetingModel and ParticipateModel copy an
 * entity's fields in their constructors, and MeetingModel also turns flags and codes into the
 * display strings a grid row shows. The other classes have no constructors or logic and are plain
 * property bags.
 */
using System;
using System.Collections.Generic;
using Models;

namespace Portal.ViewModels
{
    /// <summary>
    /// A row of the meetings grid.
    /// </summary>
    public class MeetingModel
    {
        /// <summary>
        /// The meeting itself must not be null. Only its Participate may be missing, and in that
        /// case both organizer fields become empty strings rather than null.
        /// </summary>
        public MeetingModel(Meeting meeting)
        {
            Id = meeting.Id;
            MeetingID = meeting.MeetingID;
            Subject = meeting.Subject;
            StartDate = meeting.StartDate;
            EndDate = meeting.EndDate;
            OrganizerName = meeting.Participate == null ? "" : meeting.Participate.Name;
            OrganizerEmail = meeting.Participate == null ? "" : meeting.Participate.Email;
            Status = meeting.Status;
            // Comparing with true makes any value other than true read as "No", including null
            // where the field allows it. The same holds on the next line, so a null
            // isFewParticpants shows as "Group Meeting".
            RecurringMeeting = meeting.RecurringMeeting == true ? "Yes" : "No";
            MeetingType = meeting.isFewParticpants == true ? "1:1 Meeting" : "Group Meeting";
            // The wrap-up counts as sent when formId holds anything other than "closed" in any
            // letter case. A null, empty, "closed" or "CLOSED" formId gives "Not Sent", while
            // "abc123" gives "Sent".
            WrapupStatus = string.IsNullOrEmpty(meeting.formId) || meeting.formId.ToLower() == "closed" ? "Not Sent" : "Sent";
            // ReportStatus is "Yes" only when finalcamaginId is exactly 1000; any other value,
            // such as 999 or 1001, gives "No".
            ReportStatus = meeting.finalcamaginId == 1000 ? "Yes" : "No";
        }

        public int Id { get; set; }
        public string MeetingID { get; set; }
        public string Subject { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string OrganizerName { get; set; }
        public string OrganizerEmail { get; set; }
        public string Status { get; set; }
        public string RecurringMeeting { get; set; }
        public string MeetingType { get; set; }
        public string WrapupStatus { get; set; }
        public string ReportStatus { get; set; }
    }

    /// <summary>
    /// A row of the participants grid.
    /// </summary>
    public class ParticipateModel
    {
        public ParticipateModel(Participate participate)
        {
            Id = participate.Id;
            Name = participate.Name;
            Email = participate.Email;
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }

    /// <summary>
    /// Holds the whole Meeting entity rather than copying its fields, so a view reading it sees the
    /// entity's own values.
    /// </summary>
    public class View_MeetingModel
    {
        public Meeting Meeting { get; set; }
    }

    /// <summary>
    /// A participant of a meeting with the answers of their survey.
    /// </summary>
    public class ParticipateViewModel
    {
        public int Id { get; set; }
        public string ParticpantRole { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public decimal MeetingScore { get; set; }
        public int Rating { get; set; }
        public DateTime? SubmitDate { get; set; }
        public DateTime? ReminderDate { get; set; }
        public int VoteResult { get; set; }
        /// <summary>
        /// VoteRefIds has no initializer, so it stays null until something assigns it.
        /// </summary>
        public List<string> VoteRefIds { get; set; }
        public string MeetingFeelingAnswer { get; set; }
        public string MissingAnswer { get; set; }
        public string EffectiveMeetingAnswer { get; set; }
        public string MeetingStartOTimeAnswer { get; set; }
        public int RecognationStreaks { get; set; }
        public bool Resend { get; set; }
        public bool Is1To1 { get; set; }
        public string DoYouKnowMeetingKindAnswer1to1 { get; set; }
        public string MeetingAdvanceAnswer1to1 { get; set; }
        public string OtherMeetingKindAnswer1to1 { get; set; }
        public string OtherMeetingAdvanceAnswer1to1 { get; set; }
        public string MeetingKindAnswer1to1 { get; set; }
        public string QuestionsNotAnswerAnswer1to1 { get; set; }
        public string TypeFormAccessToken { get; set; }
        public string TypeFormNetworkId { get; set; }
        public string TypeFormUserAgent { get; set; }
    }

    public class CustomTemplateViewModel
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// A row of a report query: a count or sum, the participant it belongs to and their name.
    /// </summary>
    public class QueryModel
    {
        public int Value { get; set; }
        public int Participate { get; set; }
        public string Name { get; set; }
    }
}
