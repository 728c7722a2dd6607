using System;
using System.Linq;
using DAL;
using Models;
using Portal.Models;

namespace Portals.Models
{
    public class ManageMeetings
    {
        private readonly IUnitOfWork<Meeting> _unitOfWork = new UnitOfWork<Meeting>(new Entity("Entity"), "");
        private readonly IUnitOfWork<MeetingUser> _ParticipateMeetingunitOfWork = new UnitOfWork<MeetingUser>(new Entity("Entity"), "");

        /// <summary>
        /// The final report of a meeting: the shares (in percent) of its participants who answered the survey,
        /// who got what they needed and who saw it start on time.
        /// </summary>
        public FinalResultModel GetFinalReportData(string formId)
        {
            var completion = new ManageData().GetFinalReportData(formId);
            var participates = completion.ScoresParticpant;
            return new FinalResultModel
            {
                MeetingCompletion = completion.MeetingCompletion,
                overallGetTheyNeed = Percentage(participates.Count(c => c.EffectiveMeetingAnswer == "Yes"), participates.Count),
                overallMeetingStartOnTime = Percentage(participates.Count(c => c.IsMeetingStartOnTimeAnswer == "Yes"), participates.Count)
            };
        }

        /// <summary>
        /// Minutes of the meetings of a participant that start in [from, to).
        /// </summary>
        public int GetMeetingsDuration(int participateId, DateTime from, DateTime to)
        {
            var meetingIds = _ParticipateMeetingunitOfWork.DoWork.List(c => c.ParticipateId == participateId).Select(c => c.MeetingId).ToList();
            return _unitOfWork.DoWork.List(c => meetingIds.Contains(c.Id) && c.StartDate >= from && c.StartDate < to).Sum(c => c.Duration ?? 0);
        }

        private static decimal Percentage(int count, int total)
        {
            return total == 0 ? 0 : Math.Round((decimal)count * 100 / total, 2);
        }
    }

    public class FinalResultModel
    {
        public decimal MeetingCompletion { get; set; }
        public decimal overallGetTheyNeed { get; set; }
        public decimal overallMeetingStartOnTime { get; set; }
    }

    public static class ExtensionMethods
    {
        /// <summary>
        /// That day of the week before the date's week (weeks start on Monday).
        /// </summary>
        public static DateTime DayOfLastWeek(DateTime date, DayOfWeek day)
        {
            var monday = date.Date.AddDays(-(((int)date.DayOfWeek + 6) % 7) - 7);
            return monday.AddDays(((int)day + 6) % 7);
        }
    }
}
