/*
 * Calls the reporting queries and the generic unit of work directly against the database, with
 * rows inserted by SQL. The open-rate test ties each participant to mail message ids and stores
 * event rows for some of them; the rate is the share of participants with a matching event. The
 * completion and participant averages are checked over a date range with one meeting and over one
 * with none. The unit-of-work test adds, reads, edits and deletes a participant through separate
 * instances.
 */
using System;
using System.Linq;
using DAL;
using Models;
using Portal.Models;
using Xunit;

namespace Portal.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void OpenRatesAreTheSharesOfParticipantsWhoseMailWasClickedOrOpened()
        {
            var tag = Guid.NewGuid().ToString("N");
            int meeting = Db.Meeting("Subject", tag);
            for (int i = 0; i < 4; i++)
            {
                // Each participant gets a wrap-up and a report message id ending in its index,
                // e.g. "wrap"+tag+0 for the first.
                int participate = Db.Insert("insert into Participate (Name, Email) values (@p0, @p1)", "P" + i, tag + i + "@example.com");
                Db.Insert("insert into MeetingUsers (MeetingId, ParticipateId, SGMessageID, SGFinalReportMessageID) values (@p0, @p1, @p2, @p3)",
                    meeting, participate, "wrap" + tag + i, "report" + tag + i);
            }
            // wrap-up: two of four clicked (one of them twice); report: one of four opened, one only delivered
            Db.Insert("insert into SendGridMessages (XMESSAGEID, eventName) values (@p0, 'CLICK')", "wrap" + tag + 0);
            // A second click on the same message; the rate counts participants, so this must not
            // raise it.
            Db.Insert("insert into SendGridMessages (XMESSAGEID, eventName) values (@p0, 'CLICK')", "wrap" + tag + 0);
            Db.Insert("insert into SendGridMessages (XMESSAGEID, eventName) values (@p0, 'CLICK')", "wrap" + tag + 1);
            Db.Insert("insert into SendGridMessages (XMESSAGEID, eventName) values (@p0, 'OPEN')", "report" + tag + 2);
            Db.Insert("insert into SendGridMessages (XMESSAGEID, eventName) values (@p0, 'DELIVERED')", "report" + tag + 3);

            // Participants 0 and 1 clicked the wrap-up mail: 2 of 4 = 50.
            Assert.Equal(50.0m, ManageReports.StretchMeetingWrapUPOpenRate(meeting));
            // 1/4 is rounded to one decimal (0.3) before it is multiplied by 100, as the query is written
            Assert.Equal(30.0m, ManageReports.StretchMeetingReportOpenRate(meeting));
        }

        [Fact]
        public void CompletionRateAndParticipantsPerMeetingOfADateRange()
        {
            int meeting = Db.Meeting("Subject", "Old");
            // An end date in 1990 puts this meeting inside the 1990 range and out of the ranges
            // other tests' meetings fall in.
            Db.Scalar("update Meeting set EndDate = @p0 where Id = @p1", new DateTime(1990, 6, 1), meeting);
            Db.Insert("insert into MeetingUsers (MeetingId, SubmitDate) values (@p0, @p1)", meeting, new DateTime(1990, 6, 2));
            Db.Insert("insert into MeetingUsers (MeetingId) values (@p0)", meeting);
            // One of the two participants submitted, so completion is 1 / 2 = 50, and participants
            // per meeting is 2.
            Assert.Equal(50m, ManageReports.StretchOverallWrapUpAvarageComplationRate(new DateTime(1990, 1, 1), new DateTime(1991, 1, 1)));
            Assert.Equal(2m, ManageReports.StretchAvarageNumberofMeetingParticpant(new DateTime(1990, 1, 1), new DateTime(1991, 1, 1)));
            // a range with no meeting and no submission in it
            Assert.Equal(0m, ManageReports.StretchOverallWrapUpAvarageComplationRate(new DateTime(1980, 1, 1), new DateTime(1981, 1, 1)));
            // With no meeting in the range the averages come back as 0 rather than failing on a
            // division by zero.
            Assert.Equal(0m, ManageReports.StretchAvarageNumberofMeetingParticpant(new DateTime(1980, 1, 1), new DateTime(1981, 1, 1)));
        }

        [Fact]
        public void UnitOfWorkAddsReadsEditsAndDeletes()
        {
            var email = Guid.NewGuid().ToString("N") + "@example.com";
            var unit = new UnitOfWork<Participate>(new Entity("Entity"), "");
            var participate = new Participate { Name = "Ann", Email = email };
            unit.DoWork.Add(participate);
            Assert.True(unit.SaveResult().Succeeded);
            // Saving sets the database id on the added object.
            Assert.True(participate.Id > 0);

            // A fresh unit, so the read comes from the database and not from the first unit's
            // tracked object.
            var again = new UnitOfWork<Participate>(new Entity("Entity"), "");
            var read = again.DoWork.FirstOrDefault(c => c.Email == email);
            Assert.Equal("Ann", read.Name);
            read.Name = "Anna";
            again.DoWork.Edit(read);
            Assert.True(again.SaveResult().Succeeded);
            // The edit is checked with plain SQL, apart from the unit of work.
            Assert.Equal("Anna", Db.Scalar("select Name from Participate where Id = @p0", participate.Id));

            again.DoWork.DeleteRange(again.DoWork.List(c => c.Email == email).ToList());
            Assert.True(again.SaveResult().Succeeded);
            // A third unit confirms the delete was stored.
            Assert.False(new UnitOfWork<Participate>(new Entity("Entity"), "").DoWork.IsExist(c => c.Email == email));
        }
    }
}
