/*
 * Records meeting invitations and their participants, then gathers survey answers and meeting
 * scores into reports. SaveInvitation works in a set order: the organizer is registered first,
 * then the meeting, then each recipient, and each is linked to the meeting through a MeetingUser
 * row. Every lookup is by a natural key (meeting UniqueID, participant email, meeting and
 * participant pair), so running an invitation again updates or reuses rows instead of adding
 * duplicates. Survey answers flow through UpdateUserMeetingScores, which recomputes the meeting
 * averages and vote counts. The static methods read settings through their own short-lived
 * context.
 */
using DAL;
using System;
using System.Linq;
using System.Data.Entity;
using System.Net.Mail;
using System.Collections.Generic;
using System.Data.Common;
using ManagmentLibrary;
using Models;

namespace Portal.Models
{
    public class ManageData
    {
        /// <summary>
        /// Each unit of work wraps its own Entity context, so entities are linked across them only
        /// by their integer Ids, never by navigation objects.
        /// </summary>
        private readonly IUnitOfWork<global::Models.Meeting> _unitOfWork = new UnitOfWork<global::Models.Meeting>(new global::Models.Entity("Entity"), "");
        private readonly IUnitOfWork<global::Models.Participate> _ParticipateunitOfWork = new UnitOfWork<global::Models.Participate>(new global::Models.Entity("Entity"), "");
        private readonly IUnitOfWork<global::Models.MeetingUser> _ParticipateMeetingunitOfWork = new UnitOfWork<global::Models.MeetingUser>(new global::Models.Entity("Entity"), "");

        /// <summary>
        /// Organizer must hold at least one address, and only the first is used. The meeting has to
        /// exist before any link row, because links need Meeting.Id.
        /// </summary>
        public void SaveInvitation(Invitation InvitiationObject)
        {
            var Organizer = RegisterParticipate(InvitiationObject.Organizer.FirstOrDefault());
            var Meeting = RegisterMeeting(InvitiationObject, Organizer);
            RegisterParticipateToMeeting(Organizer, Meeting.Id, true);

            foreach (var Addr in InvitiationObject.EmailReception)
            {
                var Participate = RegisterParticipate(Addr);
                RegisterParticipateToMeeting(Participate, Meeting.Id);
            }
        }

        public Meeting RegisterMeeting(Invitation InvitiationObject, Participate Organizer)
        {
            var meeting = new Meeting();
            // A meeting is matched by the invitation's UniqueID, so a resent or updated invitation
            // edits the stored row. The edit path also resets the overall rating and score to
            // zero.
            if (_unitOfWork.DoWork.IsExist(c => c.MeetingID == InvitiationObject.UniqueID))
            {
                meeting = _unitOfWork.DoWork.FirstOrDefault(c => c.MeetingID == InvitiationObject.UniqueID);
                meeting.Duration = InvitiationObject.Duration;
                meeting.Subject = InvitiationObject.Subject;
                meeting.Status = InvitiationObject.Status;
                meeting.MailDate = InvitiationObject.MailDate;
                meeting.StartDate = InvitiationObject.StartDate.To12Datetime();
                meeting.EndDate = InvitiationObject.EndDate.To12Datetime();
                meeting.Status = InvitiationObject.Status;
                meeting.Location = InvitiationObject.Location;
                meeting.Organizer = Organizer.Id;
                meeting.MeetingID = InvitiationObject.UniqueID;
                meeting.MeetingOverAllRating = 0.00M;
                meeting.MeetingOverAllScore = 0.00M;
                meeting.timeZone = InvitiationObject.TimeZone;
                _unitOfWork.DoWork.Edit(meeting);
            }
            else
            {
                meeting.Duration = InvitiationObject.Duration;
                meeting.Subject = InvitiationObject.Subject;
                meeting.Status = InvitiationObject.Status;
                meeting.MailDate = InvitiationObject.MailDate;
                meeting.StartDate = InvitiationObject.StartDate;
                meeting.EndDate = InvitiationObject.EndDate;
                meeting.Status = InvitiationObject.Status;
                meeting.Location = InvitiationObject.Location;
                meeting.Organizer = Organizer.Id;
                meeting.MeetingID = InvitiationObject.UniqueID;
                meeting.MeetingOverAllRating = 0.00M;
                meeting.MeetingOverAllScore = 0.00M;
                meeting.timeZone = InvitiationObject.TimeZone;
                // RecurrenceId is set only when the meeting is first created; the edit path leaves
                // it as stored.
                meeting.RecurrenceId = meeting.StartDate;
                _unitOfWork.DoWork.Add(meeting);
            }
            _unitOfWork.SaveResult();
            return meeting;
        }

        /// <summary>
        /// Returns the stored participant when the email already exists. The existing name is kept
        /// even if the new address has a different display name. A new participant with no display
        /// name gets the email as its name.
        /// </summary>
        public Participate RegisterParticipate(MailAddress address)
        {
            var Participate = new Participate
            {
                Email = address.Address,
                Name = string.IsNullOrEmpty(address.DisplayName) ? address.Address : address.DisplayName
            };
            if (_ParticipateunitOfWork.DoWork.IsExist(c => c.Email == address.Address))
            {
                Participate = _ParticipateunitOfWork.DoWork.FirstOrDefault(c => c.Email == address.Address);
            }
            else
            {
                _ParticipateunitOfWork.DoWork.Add(Participate);
                // Saved right away so the returned participant's Id can be used by the caller to
                // link it to a meeting.
                _ParticipateunitOfWork.SaveResult();
            }
            return Participate;
        }

        /// <summary>
        /// Adds the link at most once per meeting and participant pair; on a repeat, the organizer
        /// flag and vote count already stored are left unchanged.
        /// </summary>
        public void RegisterParticipateToMeeting(global::Models.Participate Participate, int MeetingId, bool isOrganizer = false)
        {
            global::Models.MeetingUser newItem = new global::Models.MeetingUser()
            {
                MeetingId = MeetingId,
                ParticipateId = Participate.Id,
                IsOrganizer = isOrganizer,
                VoteResult = 0
            };
            if (_ParticipateMeetingunitOfWork.DoWork.IsExist(c => c.MeetingId == MeetingId && c.ParticipateId == Participate.Id))
            {
                newItem = _ParticipateMeetingunitOfWork.DoWork.FirstOrDefault(c => c.MeetingId == MeetingId && c.ParticipateId == Participate.Id);
            }
            else
            {
                _ParticipateMeetingunitOfWork.DoWork.Add(newItem);
                _ParticipateMeetingunitOfWork.SaveResult();
            }
        }

        public IEnumerable<global::Models.Meeting> GetEndedMeeting()
        {
            return _unitOfWork.DoWork.List(filter: c => c.EndDate.Value < DateTime.Now);
        }
        public IEnumerable<global::Models.Meeting> GetEndedMeetingWithoutServay()
        {
            // Picks ended meetings that have no survey form id recorded yet.
            return _unitOfWork.DoWork.List(filter: c => c.EndDate.Value < DateTime.Now && string.IsNullOrEmpty(c.formId));
        }
        public List<global::Models.Participate> GetParticipatesByMeetingId(int Id)
        {
            return _ParticipateMeetingunitOfWork.DoWork.List(filter: c => c.MeetingId == Id)
                .Select(c => c.Participate).ToList();
        }
        /// <summary>
        /// formId must match a meeting; otherwise Meeting is null when its Id is read.
        /// </summary>
        public List<global::Models.Participate> GetParticipatesByFormId(string formId)
        {
            var Meeting = _unitOfWork.DoWork.FirstOrDefault(c => c.formId == formId);
            return _ParticipateMeetingunitOfWork.DoWork.List(filter: c => c.MeetingId == Meeting.Id)
                .Select(c => c.Participate).ToList();
        }
        /// <summary>
        /// Returns true when the participant has no submit date yet, that is, when no answer has
        /// been recorded for them.
        /// </summary>
        public bool isUserSubmitServay(string formId, string Email)
        {
            var RegisteredMeetingForm = _unitOfWork.DoWork.FirstOrDefault(c => c.formId.Equals(formId));

            var participate =
                _ParticipateMeetingunitOfWork.DoWork.FirstOrDefault(c =>
                    c.Participate.Email == Email && c.MeetingId == RegisteredMeetingForm.Id);
            return !participate.SubmitDate.HasValue;
        }

        /// <summary>
        /// Order matters: the participant's answer is saved before the averages are recomputed, so
        /// the new answer is counted. Recognition votes are applied last. Always returns true when
        /// nothing throws.
        /// </summary>
        public bool UpdateUserMeetingScores(ParticipateAnswer Answer)
        {
            var RegisteredMeetingForm = _unitOfWork.DoWork.FirstOrDefault(c => c.formId.Equals(Answer.FormId));

            var participate =
                _ParticipateMeetingunitOfWork.DoWork.FirstOrDefault(c =>
                    c.Participate.Email == Answer.Email && c.MeetingId == RegisteredMeetingForm.Id);

            participate.MeetingRating = Answer.Rating;
            participate.MeetingScore = Answer.MeetingScore;
            participate.SubmitDate = Answer.SubmittedDate;
            participate.EffectiveMeetingAnswer = Answer.EffectiveMeetingAnswer;
            participate.MissingMeetingAnswer = Answer.MissingAnswer;
            // Example: vote ids ["Ann","Bo"] are stored as "Ann,Bo".
            participate.VoteRefId = String.Join(",", Answer.VoteRefIds);
            _ParticipateMeetingunitOfWork.DoWork.Edit(participate);
            _ParticipateMeetingunitOfWork.SaveResult();
            ReCalculateOverallMeetingScores(RegisteredMeetingForm.formId);
            RecalculateRecognitionStreak(Answer.VoteRefIds, RegisteredMeetingForm.Id);
            return true;
        }
        /// <summary>
        /// Averages cover only participants with a submit date. Example: ratings 4, 5 and 3 give 12
        /// / 3 = 4.0 after rounding to one decimal. The score is averaged the same way but not
        /// rounded.
        /// </summary>
        private void ReCalculateOverallMeetingScores(string formId)
        {
            var RegisteredMeetingForm = _unitOfWork.DoWork.FirstOrDefault(c => c.formId.Equals(formId));
            var submitted =
                _ParticipateMeetingunitOfWork.DoWork.List(
                    c => c.MeetingId == RegisteredMeetingForm.Id && c.SubmitDate != null);
            var SubmitedAttendees = submitted.Count();
            var sumOfRating = submitted.Sum(c => c.MeetingRating).Value;
            decimal Rating = Math.Round((sumOfRating / (decimal)SubmitedAttendees), 1);
            decimal Scores = (submitted.Sum(c => c.MeetingScore) / SubmitedAttendees).Value;
            RegisteredMeetingForm.MeetingOverAllScore = Scores;
            RegisteredMeetingForm.MeetingOverAllRating = Rating;
            _unitOfWork.DoWork.Edit(RegisteredMeetingForm);
            _unitOfWork.SaveResult();
        }
        /// <summary>
        /// Each name must equal the Name of a participant linked to this meeting. A name listed
        /// twice adds two votes.
        /// </summary>
        private void RecalculateRecognitionStreak(List<string> Names, int MeetingId)
        {
            foreach (var Name in Names)
            {
                var participate = _ParticipateMeetingunitOfWork.DoWork.FirstOrDefault(c => c.MeetingId == MeetingId && c.Participate.Name.Equals(Name));
                // A null vote count is treated as zero before the increment, so the first vote
                // gives 1.
                participate.VoteResult = participate.VoteResult ?? 0;
                participate.VoteResult = participate.VoteResult + 1;
                _ParticipateMeetingunitOfWork.DoWork.Edit(participate);
                _ParticipateMeetingunitOfWork.SaveResult();
            }
        }
        public global::Models.Meeting GetMeeting(int Id)
        {
            return _unitOfWork.DoWork.Find(Id);
        }

        /// <summary>
        /// Completion is the percentage of linked participants who have submitted. Example: 3 of 4
        /// gives 300 / 4 = 75.00. A meeting with no linked users makes this decimal division throw.
        /// </summary>
        public CampaginTotalResult GetFinalReportData(string formId)
        {
            CampaginTotalResult Result = new CampaginTotalResult();
            Result.Meeting = _unitOfWork.DoWork.FirstOrDefault(c => c.formId == formId);
            var meetingUsers = _ParticipateMeetingunitOfWork.DoWork.List(c => c.MeetingId == Result.Meeting.Id);

            int submittedcount = meetingUsers.Where(c => c.SubmitDate.HasValue).Count();
            Result.SubmittedParticpant = submittedcount;
            Result.MeetingCompletion =
                Math.Round((decimal)submittedcount * 100 / meetingUsers.Count(), 2);
            Result.IsAllSubmitted = meetingUsers.Count() == submittedcount;
            Result.TotalParticpant = meetingUsers.Select(c => c.Participate).ToList();
            Result.TotalParticipates = meetingUsers.Count();
            // Reads the same meeting's link rows again, this time keeping the rows themselves so
            // their scores are returned.
            Result.ScoresParticpant =
                _ParticipateMeetingunitOfWork.DoWork.List(c => c.MeetingId == Result.Meeting.Id).ToList();
            return Result;
        }

        /// <summary>
        /// A meeting qualifies when it has a survey form but no final campaign, and its end time
        /// plus the given minutes has passed. Example: minute 30 and an end time of 10:00 include
        /// the meeting from 10:30 on.
        /// </summary>
        public List<global::Models.Meeting> GetMeetingsReadytoFinalSurvey(int minute)
        {
            var Meetings = _unitOfWork.DoWork.List(c => c.finalcamaginId == null && c.formId != null);
            // The time filter runs in memory on the list already loaded.
            Meetings = Meetings.Where(c => c.EndDate.Value.AddMinutes(minute) < DateTime.Now).ToList();
            return Meetings.ToList();
        }
        /// <summary>
        /// Setting finalcamaginId removes the meeting from later GetMeetingsReadytoFinalSurvey
        /// results.
        /// </summary>
        public void UpdateFinalActiveCampaginIdAndClose(int MeetingId, int campaginId)
        {
            var item = _unitOfWork.DoWork.Find(MeetingId);
            item.finalcamaginId = campaginId;
            _unitOfWork.DoWork.Edit(item);
            _unitOfWork.SaveResult();
        }
        public void GetUnSubmittedParticpants(int meetingId)
        {
            var unsubmitted = _ParticipateMeetingunitOfWork.DoWork
                .List(c => c.SubmitDate == null && c.MeetingId == meetingId).Select(c => c.Participate).ToList();
        }

        /// <summary>
        /// The setting name must exist; a missing name leaves found null before its Value is read.
        /// </summary>
        public static string GetSettingValue(string setting)
        {
            Setting found;
            using (var context = new Entity("Entity"))
                found = context.Settings.FirstOrDefault(c => c.Name == setting);
            GC.Collect();
            return found.Value;
        }

        public static List<Setting> GetSetting()
        {
            List<Setting> settings;
            using (var context = new Entity("Entity"))
                settings = context.Settings.ToList();
            GC.Collect();
            return settings;
        }
    }
}
