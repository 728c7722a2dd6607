using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace Models
{
    /// <summary>
    /// The STRETCH meeting database (meetings, participants, their answers, streaks, settings and logs).
    /// </summary>
    public class Entity : DbContext
    {
        public Entity(string nameOrConnectionString) : base(nameOrConnectionString)
        {
        }

        public virtual DbSet<Meeting> Meetings { get; set; }
        public virtual DbSet<Participate> Participates { get; set; }
        public virtual DbSet<MeetingUser> MeetingUsers { get; set; }
        public virtual DbSet<MeetingType> MeetingTypes { get; set; }
        public virtual DbSet<RecurringMeeting> RecurringMeetings { get; set; }
        public virtual DbSet<Streak> Streaks { get; set; }
        public virtual DbSet<Setting> Settings { get; set; }
        public virtual DbSet<Log> Logs { get; set; }
    }

    [Table("Meeting")]
    public class Meeting
    {
        public int Id { get; set; }
        public string MeetingID { get; set; }
        public Nullable<int> Duration { get; set; }
        public string Subject { get; set; }
        public string Status { get; set; }
        public Nullable<DateTime> MailDate { get; set; }
        public Nullable<DateTime> StartDate { get; set; }
        public Nullable<DateTime> EndDate { get; set; }
        public Nullable<DateTime> EnddateUTC { get; set; }
        public string Location { get; set; }
        public Nullable<int> Organizer { get; set; }
        public Nullable<decimal> MeetingOverAllRating { get; set; }
        public Nullable<decimal> MeetingOverAllScore { get; set; }
        public string timeZone { get; set; }
        public Nullable<DateTime> RecurrenceId { get; set; }
        public string formId { get; set; }
        public Nullable<int> camaginId { get; set; }
        public Nullable<int> finalcamaginId { get; set; }
        public string MessageId { get; set; }
        public string SurvayLink { get; set; }
        public Nullable<int> MeetingtypeId { get; set; }
        public Nullable<bool> RecurringMeeting { get; set; }
        public string RecurringFrequancy { get; set; }
        public Nullable<int> RecurringInterval { get; set; }
        public Nullable<bool> isFewParticpants { get; set; }
        public string ServiceEmail { get; set; }

        [ForeignKey("Organizer")]
        public virtual Participate Participate { get; set; }
        [ForeignKey("MeetingtypeId")]
        public virtual MeetingType MeetingType { get; set; }
    }

    [Table("Participate")]
    public class Participate
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }

    public class MeetingUser
    {
        public int Id { get; set; }
        public int MeetingId { get; set; }
        public Nullable<int> ParticipateId { get; set; }
        public bool IsOrganizer { get; set; }
        public Nullable<int> VoteResult { get; set; }
        public Nullable<int> MeetingRating { get; set; }
        public Nullable<decimal> MeetingScore { get; set; }
        public Nullable<DateTime> SubmitDate { get; set; }
        public Nullable<DateTime> ReminderDate { get; set; }
        public Nullable<bool> IsInMeeting { get; set; }
        public string EffectiveMeetingAnswer { get; set; }
        public string MissingMeetingAnswer { get; set; }
        public string VoteRefId { get; set; }
        public string IsMeetingStartOnTimeAnswer { get; set; }
        public string ParticpantRole { get; set; }
        public string MeetingFeelingAnswer { get; set; }
        public string DoYouKnowMeetingKindAnswer1to1 { get; set; }
        public string MeetingAdvanceAnswer1to1 { get; set; }
        public string OtherMeetingKindAnswer1to1 { get; set; }
        public string OtherMeetingAdvanceAnswer1to1 { get; set; }
        public string MeetingKindAnswer1to1 { get; set; }
        public string QuestionsNotAnswerAnswer1to1 { get; set; }
        public string TypeFormToken { get; set; }
        public string TypeFormNetworkId { get; set; }
        public string TypeFormAgent { get; set; }

        public virtual Participate Participate { get; set; }
    }

    [Table("MeetingType")]
    public class MeetingType
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    [Table("RecurringMeeting")]
    public class RecurringMeeting
    {
        public int Id { get; set; }
        public Nullable<int> MeetingId { get; set; }
        public string Frequancy { get; set; }
    }

    public class Streak
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public Nullable<bool> isActive { get; set; }
        public Nullable<int> ParticipateId { get; set; }
        public Nullable<int> MeetingId { get; set; }
        public Nullable<DateTime> StreakDate { get; set; }
        public Nullable<int> TypeId { get; set; }
        public Nullable<int> Value { get; set; }
    }

    public class Setting
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class Log
    {
        public int Id { get; set; }
        public Nullable<DateTime> LogDate { get; set; }
        public string Text { get; set; }
    }
}
