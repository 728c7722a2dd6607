/*
 * Runs raw SQL against the application database to produce report figures: meeting counts,
 * top-five organiser and vote rankings, and per-meeting or overall rates. Each method opens its
 * own ApplicationDbContext and builds a query string. An enddate range filter is appended only
 * when both bounds are given. DateParameters supplies parameters under the same condition, so the
 * filter text and the parameter array stay in step. Scalar methods return the first row, or the
 * type's default when no row comes back.
 */
using Portal.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace Portal.Models
{
    public class ManageReports
    {
        private static object[] DateParameters(DateTime? dateFrom, DateTime? dateto)
        {
            return ((dateFrom.HasValue) && (dateto.HasValue))
                ? new object[] { new SqlParameter("@dateFrom", dateFrom.Value), new SqlParameter("@dateTo", dateto.Value) }
                : new object[0];
        }

        /// <summary>
        /// COUNT(formid) counts only rows whose formid is not null.
        /// </summary>
        public static int StretchMeetingCount(DateTime? dateFrom = null, DateTime? dateto = null)
        {

            int count = 0;

            using (ApplicationDbContext context = new ApplicationDbContext())
            {
                // Both bounds are exclusive: a meeting ending exactly at dateFrom or dateTo is
                // left out.
                var dateFilterQuery = ((dateFrom.HasValue) && (dateto.HasValue)) == true ? "where enddate > @dateFrom AND enddate < @dateTo  " : "";

                var selectQuery = "select Count(formid) as MeetingCount from Meeting  " + dateFilterQuery + "  ";

                count = context.Database.SqlQuery<int>(selectQuery, DateParameters(dateFrom, dateto)).FirstOrDefault();
            }
            return count;
        }

        /// <summary>
        /// Counts joined rows, one per meeting user of a meeting with finalcamaginId 1000. A
        /// qualifying meeting with 4 users therefore adds 4.
        /// </summary>
        public static int StretchWrapUpReportToUserCount(DateTime? dateFrom = null, DateTime? dateto = null)
        {

            int count = 0;

            using (ApplicationDbContext context = new ApplicationDbContext())
            {
                // The clause starts with AND because the base query already has a WHERE.
                var dateFilterQuery = ((dateFrom.HasValue) && (dateto.HasValue)) == true ? "AND   enddate > @dateFrom AND enddate < @dateTo  " : "";
                var selectQuery = @"select  Count(Meeting.[finalcamaginId]) AS MeetingCount from Meeting
                               inner join meetingusers on meeting.id=meetingusers.meetingid 
                               where [finalcamaginId]=1000  " + dateFilterQuery + "  ";
                count = context.Database.SqlQuery<int>(selectQuery, DateParameters(dateFrom, dateto)).FirstOrDefault();
            }
            return count;
        }
        
        /// <summary>
        /// Same filter as the method above but without the join, so each qualifying meeting counts
        /// once.
        /// </summary>
        public static int StretchWrapUpReportCount(DateTime? dateFrom = null, DateTime? dateto = null)
        {

            int count = 0;

            using (ApplicationDbContext context = new ApplicationDbContext())
            {
                var dateFilterQuery = ((dateFrom.HasValue) && (dateto.HasValue)) == true ? "AND   enddate > @dateFrom AND enddate < @dateTo  " : "";
                var selectQuery = @"select  Count(Meeting.[finalcamaginId]) AS MeetingCount from Meeting 
                               where [finalcamaginId]=1000  " + dateFilterQuery + "  ";
                count = context.Database.SqlQuery<int>(selectQuery, DateParameters(dateFrom, dateto)).FirstOrDefault();
            }
            return count;
        }

        /// <summary>
        /// Ranks organisers by meeting count and keeps the top five. Columns are aliased Value,
        /// Participate and Name so that SqlQuery can map them onto QueryModel by name.
        /// </summary>
        public static List<QueryModel> TopStretchOrganiser(DateTime? dateFrom = null, DateTime? dateto = null)
        {

            List<QueryModel> dataList = null;

            using (ApplicationDbContext context = new ApplicationDbContext())
            {
                var dateFilterQuery = ((dateFrom.HasValue) && (dateto.HasValue)) == true ? "where enddate > @dateFrom AND enddate < @dateTo  " : "";
                var selectQuery = @"select top 5 count(Meeting.id) AS Value , organizer as Participate , [dbo].[Participate].Name from meeting 
                              inner join [dbo].[Participate] on meeting.organizer= [dbo].[Participate].Id 
                               " + dateFilterQuery + @"
                              group by [dbo].[Participate].Name ,  organizer order by Value desc";
                dataList = context.Database.SqlQuery<QueryModel>(selectQuery, DateParameters(dateFrom, dateto)).ToList();
            }
            return dataList;
        }
        /// <summary>
        /// Sums voteresult per participant across meetings and keeps the five highest. The Meeting
        /// join is what provides enddate for the optional filter.
        /// </summary>
        public static List<QueryModel> TopStretchThumbsUp(DateTime? dateFrom = null, DateTime? dateto = null)
        {

            List<QueryModel> dataList = null;

            using (ApplicationDbContext context = new ApplicationDbContext())
            {
                var dateFilterQuery = ((dateFrom.HasValue) && (dateto.HasValue)) == true ? "where enddate > @dateFrom AND enddate < @dateTo  " : "";
                var selectQuery = @"select top 5 meetingusers.ParticipateId as Participate ,[Participate].Name,  sum(meetingusers.voteresult) as Value from meetingusers
                               inner join [dbo].[Meeting] on meetingusers.meetingid= [dbo].[Meeting].Id 
                               inner join [dbo].[Participate] on meetingusers.ParticipateId= [dbo].[Participate].Id 
                               "+ dateFilterQuery+ @"
                               group by [ParticipateId] ,[Participate].Name order by Value desc";
                dataList = context.Database.SqlQuery<QueryModel>(selectQuery, DateParameters(dateFrom, dateto)).ToList();
            }
            return dataList;
        }
        
        /// <summary>
        /// Divides the distinct message ids that have a CLICK event, matched through SGMessageID,
        /// by the meeting's total user count. The ratio is converted to Decimal(16,1) before
        /// multiplying by 100: for 3 of 8 users, 0.375 becomes 0.4 and the method returns 40.0.
        /// With no users, nullif makes the ratio null and isnull returns 0.
        /// </summary>
        public static decimal StretchMeetingWrapUPOpenRate(int MeetingId)
        {
            decimal OpenRate=0;

            using (ApplicationDbContext context = new ApplicationDbContext())
            {
                
                var selectQuery = @"select isnull(convert(Decimal(16,1), (count( DISTINCT SendGridMessages.xmessageid )/
                CAST( nullif((select count(id)  from  meetingusers where meetingid=@meetingId), 0)as decimal )))*100, 0) from meeting  
                inner join meetingusers on meeting.id = meetingusers.meetingid
                inner join [dbo].[SendGridMessages] on meetingusers.[SGMessageID]=SendGridMessages.xmessageid
                where meeting.id =@meetingId and SendGridMessages.eventname ='CLICK'";
                OpenRate = context.Database.SqlQuery<decimal>(selectQuery, new SqlParameter("@meetingId", MeetingId)).FirstOrDefault();
            }
            return OpenRate;
        }
        /// <summary>
        /// Same calculation, matched through SGFinalReportMessageID and counting OPEN events.
        /// </summary>
        public static decimal StretchMeetingReportOpenRate(int MeetingId)
        {
            decimal OpenRate = 0;

            using (ApplicationDbContext context = new ApplicationDbContext())
            {

                var selectQuery = @"select isnull(convert(Decimal(16,1), (count( DISTINCT SendGridMessages.xmessageid )/ 
                CAST( nullif((select count(id)  from  meetingusers where meetingid=@meetingId), 0)as decimal )))*100, 0)from meeting  
                inner join meetingusers on meeting.id = meetingusers.meetingid
                inner join [dbo].[SendGridMessages] on meetingusers.[SGFinalReportMessageID]=SendGridMessages.xmessageid
                where meeting.id =@meetingId and SendGridMessages.eventname ='OPEN'";
                OpenRate = context.Database.SqlQuery<decimal>(selectQuery, new SqlParameter("@meetingId", MeetingId)).FirstOrDefault();
            }
            return OpenRate;
        }
        /// <summary>
        /// Meeting-user rows with a non-null submitdate over all joined rows, rounded to
        /// Decimal(16,2) before multiplying by 100, so 2 of 3 gives 0.67 and then 67.00. An empty
        /// result set yields 0 through nullif and isnull.
        /// </summary>
        public static decimal StretchOverallWrapUpAvarageComplationRate(DateTime? dateFrom = null, DateTime? dateto = null)
        {
            decimal completionRate = 0;

            using (ApplicationDbContext context = new ApplicationDbContext())
            {
                var dateFilterQuery = ((dateFrom.HasValue) && (dateto.HasValue)) == true ? " Where enddate > @dateFrom AND enddate < @dateTo  " : "";
                var selectQuery = @"select  isnull(convert(Decimal(16,2),
                            (COUNT(submitdate)/ CAST( nullif( COUNT(meetingusers.id), 0)as decimal )))*100, 0)
                            FROM meetingusers inner join [dbo].[Meeting] on meetingusers.meetingid= [dbo].[Meeting].Id " + dateFilterQuery+" ";

                completionRate = context.Database.SqlQuery<decimal>(selectQuery, DateParameters(dateFrom, dateto)).FirstOrDefault();
            }
            return completionRate;
        }
        /// <summary>
        /// The inner join counts only meetings that have at least one user, so 10 user rows across
        /// 4 meetings gives 2.50.
        /// </summary>
        public static decimal StretchAvarageNumberofMeetingParticpant(DateTime? dateFrom = null, DateTime? dateto = null)
        {
            decimal average = 0;

            using (ApplicationDbContext context = new ApplicationDbContext())
            {
                var dateFilterQuery = ((dateFrom.HasValue) && (dateto.HasValue)) == true ? " Where enddate > @dateFrom AND enddate < @dateTo  " : "";
                var selectQuery = @"select  isnull(convert(Decimal(16,2), count(meetingusers.id)/ CAST( nullif(count( DISTINCT meeting.id), 0) as decimal )), 0) from meetingusers 
                inner join [dbo].[Meeting] on meetingusers.meetingid= [dbo].[Meeting].Id  " + dateFilterQuery+ " ";

                average = context.Database.SqlQuery<decimal>(selectQuery, DateParameters(dateFrom, dateto)).FirstOrDefault();
            }
            return average;
        }
    }
}
