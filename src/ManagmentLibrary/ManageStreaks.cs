/*
 * Keeps a running count, per participant, of consecutive meetings in three categories: received
 * votes, organised the meeting, and submitted a wrap-up while present. Each private Add method
 * reads that participant's newest streak of its type through GetLast. It adds one to that value
 * when its condition holds and otherwise restarts the count at zero. AddStreak then stores the
 * result as a new Streak row, so the history keeps one row per meeting and type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DAL;
using Models;

namespace Portal.Models
{
    public class ManageStreaks
    {
        /// <summary>
        /// Every read and write of streak rows in this class goes through this unit of work, which
        /// GetLast and AddStreak both use.
        /// </summary>
        readonly IUnitOfWork<Streak> _unitOfWork = new UnitOfWork<Streak>(new Entity("Entity"), "");
        readonly IUnitOfWork<Participate> _ParticipateunitOfWork = new UnitOfWork<Participate>(new Entity("Entity"), "");
        readonly IUnitOfWork<MeetingUser> _ParticipateMeetingunitOfWork = new UnitOfWork<MeetingUser>(new Entity("Entity"), "");

        public void Build(MeetingUser meetingParticpate)
        {
        }
        private void AddRecognationStreaks(MeetingUser meetingParticpate)
        {
            // ParticipateId must have a value here, because .Value throws when it is null.
            // Example: the last Recognation value is 3 and VoteResult is 2, giving 4; a VoteResult
            // of null or 0 gives 0.
            var type = streaksType.Recognation;
            var lastRecognizationStreak = GetLast(meetingParticpate.ParticipateId.Value,type);
            var streakNumber = lastRecognizationStreak?.Value??0;
            int StreakValue = (meetingParticpate.VoteResult != null && meetingParticpate.VoteResult > 0) ? (streakNumber + 1) : 0;
            
            AddStreak(meetingParticpate, type, StreakValue);
        }

        private void AddOrganiserStreaks(MeetingUser meetingParticpate)
        {
            var type = streaksType.Organiser;
            var lastOrganiserStreak = GetLast(meetingParticpate.ParticipateId.Value, type);
            var streakNumber = lastOrganiserStreak?.Value ?? 0;
            // Example: the last Organiser value is 2, so an organiser gets 3 and anyone else
            // restarts at 0.
            int StreakValue = meetingParticpate.IsOrganizer ? (streakNumber + 1) : 0;

            AddStreak(meetingParticpate, type, StreakValue);
        }

        private void AddWrapUpStreaks(MeetingUser meetingParticpate)
        {
            var type = streaksType.Wrapup;
            var lastWrapupStreak = GetLast(meetingParticpate.ParticipateId.Value, type);
            var streakNumber = lastWrapupStreak?.Value ?? 0;
            int StreakValue = (meetingParticpate.SubmitDate != null && !meetingParticpate.IsMeetingStartOnTimeAnswer.Equals("I wasn't there") ) ? (streakNumber + 1) : 0;

            AddStreak(meetingParticpate, type, StreakValue);
        }

        /// <summary>
        /// Saves the row at once, so each call is its own save. StreakDate is the local current
        /// time, which is the value GetLast sorts on to find the newest row.
        /// </summary>
        private void AddStreak(MeetingUser meetingParticpate, streaksType type,int Value)
        {
            var streak = new Streak
            {
                Description = type.ToString(),
                isActive = true,
                ParticipateId = meetingParticpate.ParticipateId,
                MeetingId = meetingParticpate.MeetingId,
                StreakDate = DateTime.Now,
                TypeId = (int)type,
                Value = Value
            };


            _unitOfWork.DoWork.Add(streak);
            _unitOfWork.SaveResult();

        }

        private  Streak GetLast(int particpateId ,streaksType type)
        {
            // Filters to one participant and type, then takes the row with the latest StreakDate.
            // It returns null when there is none, which the callers turn into a starting value of
            // 0.
            return _unitOfWork.DoWork.List(expression: c => c.ParticipateId == particpateId && c.TypeId == ((int)type)).OrderByDescending(c => c.StreakDate).FirstOrDefault();
        }
    }
}
