/*
 * Tests the meeting and participant screens, their JSON searches and Excel exports, the wrap-up
 * mail and two model helpers against one data set. MeetingData is shared by all tests of
 * MeetingTests through xUnit's class fixture. It inserts twelve participants and four meetings,
 * with their attendee rows, answers, mail events, a recurrence and streaks. The random prefix T
 * marks every subject, name, email and MeetingID, so searches filtered by T see only these rows.
 * Each test signs in a new user, reads JSON with Json.NET, workbooks with EPPlus and HTML rows
 * with regexes. Meetings that tests add carry subjects without T, so those searches still return
 * exactly A to D.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using OfficeOpenXml;
using Portals.Models;
using Xunit;

namespace Portal.Tests
{
    /// <summary>p00..p11 and meetings A (past, big, report sent), B (1:1, cancelled), C (A's MeetingID, weekly), D (tomorrow).</summary>
    public class MeetingData
    {
        /// <summary>
        /// Eight hex digits from a new Guid, put in front of every subject, name, email, MeetingID
        /// and survey link of this data.
        /// </summary>
        public readonly string T = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// P[i] is the Participate id of participant i.
        /// </summary>
        public readonly int[] P = new int[12];
        /// <summary>
        /// Au[i] is the MeetingUsers id of participant i on meeting A, used to open single survey
        /// results.
        /// </summary>
        public readonly int[] Au = new int[12];
        /// <summary>
        /// Meeting ids; D09 is p09's unanswered attendee row on D, the one row the resend tests
        /// expect a button and a mail for.
        /// </summary>
        public readonly int A, B, C, D, D09;

        public MeetingData()
        {
            for (int i = 0; i < 12; i++)
                P[i] = Db.Insert("insert into Participate (Name, Email) values (@p0, @p1)", Name(i), Email(i));
            // Subjects run d, c, b, a for A to D, so a subject sort reverses the id order. A and C
            // share the MeetingID T-x. B lasts 25920 minutes, 18 days, so it ends after A and C.
            // Only A has a score, and D starts a day after now.
            A = Meeting(T + " d", 2, new DateTime(2024, 1, 9, 9, 0, 0), 30, "CONFIRMED", true, false, T + "-fa", 1000, 3, "-x", 11.5m);
            B = Meeting(T + " c", 0, new DateTime(2024, 1, 2, 10, 0, 0), 25920, "CANCELLED", false, true, "closed", null, 1, "-y", null);
            C = Meeting(T + " b", 3, new DateTime(2024, 1, 5, 10, 0, 0), 60, "TENTATIVE", true, false, null, 5, 2, "-x", null);
            D = Meeting(T + " a", 1, DateTime.Now.AddDays(1), 60, "BUSY", false, false, T + "-fd", null, 2, "-z", null);
            for (int i = 0; i < 12; i++)
            {
                // Every participant attends A, and p00 to p07 submitted, at the minute equal to i.
                // The effective answer is Yes for six and No for two. On time is Yes for five and
                // No for two, and p07 was not there. Score is 10 + i/2 as a decimal, rating i % 5
                // + 1 and votes i % 3, so p01 gets 10.5, 2 and 1. Completion is 8/12 (66.67 %),
                // effective 6/12 (50 %) and on time 5/12 (41.67 %).
                Au[i] = User(A, i, i < 8 ? new DateTime(2024, 1, 9, 11, i, 0) : (DateTime?)null, i < 6 ? "Yes" : i < 8 ? "No" : null,
                    i < 5 ? "Yes" : i < 7 ? "No" : i < 8 ? "I wasn't there." : null, 10 + i / 2m, i % 5 + 1, i % 3);
                // the wrap-up mail of p00..p05 was clicked, the report of p00..p02 opened
                Db.Scalar("update MeetingUsers set SGMessageID = @p1, SGFinalReportMessageID = @p2 where Id = @p0; insert into SendGridMessages (XMESSAGEID, eventName) values (@p1, @p3), (@p2, @p4)",
                    Au[i], T + "w" + i, T + "r" + i, i < 6 ? "CLICK" : "", i < 3 ? "OPEN" : "");
            }
            // p01 also gets two free-text answers and the comma-joined names of p03 and p04 as
            // VoteRefId, later shown as the thumbs-up list.
            Db.Scalar("update MeetingUsers set MeetingFeelingAnswer = 'Energized', MissingMeetingAnswer = 'More time', VoteRefId = @p1 where Id = @p0", Au[1], Name(3) + "," + Name(4));
            // User's return value goes straight in as @p0, so the 1:1 answers land on p00's
            // submitted row on B.
            Db.Scalar("update MeetingUsers set DoYouKnowMeetingKindAnswer1to1 = 'Yes', MeetingKindAnswer1to1 = 'Coaching' where Id = @p0", User(B, 0, new DateTime(2024, 1, 2, 12, 0, 0), "Yes", "Yes"));
            // These rows make the participant filters distinct: p04 is on A and B, p06 on A and C,
            // p08 on A and D, and on D only p09 has not submitted.
            User(B, 4, null);
            User(C, 3, new DateTime(2024, 1, 5, 12, 0, 0), "Yes", "Yes");
            User(C, 5, null);
            User(C, 6, null);
            User(D, 8, DateTime.Now);
            D09 = User(D, 9, null);
            // The recurrence row names C, yet A's detail page and export expect WEEKLY; A shares
            // C's MeetingID.
            Db.Insert("insert into RecurringMeeting (MeetingId, Frequancy) values (@p0, 'WEEKLY')", C);
            // p01: recognition streaks 3 (newest) and 1, organiser 4
            Db.Insert("insert into Streaks (Description, Value, TypeId, ParticipateId, isActive, StreakDate, MeetingId) values ('Recognation', 3, 1, @p0, 1, '2024-01-09', @p1), " +
                "('Recognation', 1, 1, @p0, 1, '2023-12-01', @p2), ('Organiser', 4, 2, @p0, 1, '2024-01-02', @p2)", P[1], A, B);
        }

        /// <summary>
        /// Two-digit index, so i = 3 gives T p03, and a search for T p1 matches p10 and p11 but not
        /// p01.
        /// </summary>
        public string Name(int i) { return T + " p" + i.ToString("00"); }

        public string Email(int i) { return T + "." + i + "@example.com"; }

        /// <summary>
        /// Maps null to DBNull.Value, since ADO.NET does not send a parameter whose value is null.
        /// </summary>
        public static object N(object value) { return value ?? DBNull.Value; }

        /// <summary>
        /// Inserts a meeting organized by the participant at index organizer. EndDate and
        /// EnddateUTC are start plus minutes. The MeetingID is T + uid, and the survey link ends in
        /// T + uid, which the resend mail must contain.
        /// </summary>
        public int Meeting(string subject, int organizer, DateTime start, int minutes, string status, bool recurring, bool oneToOne, string formId, int? report, int type, string uid, decimal? score)
        {
            return Db.Insert("insert into Meeting (Subject, Organizer, StartDate, EndDate, EnddateUTC, Duration, Status, RecurringMeeting, isFewParticpants, formId, finalcamaginId, MeetingtypeId, MeetingID, MeetingOverAllScore, SurvayLink, timeZone) " +
                "values (@p0, @p1, @p2, @p3, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, 'UTC')",
                subject, P[organizer], start, start.AddMinutes(minutes), minutes, status, recurring, oneToOne, N(formId), N(report), type, T + uid, N(score), "https://forms.example/" + T + uid);
        }

        /// <summary>
        /// Inserts an attendee row for participant index p on the meeting and returns its id;
        /// answers not given stay null.
        /// </summary>
        public int User(int meeting, int p, DateTime? submitted, string effective = null, string onTime = null, decimal? score = null, int? rating = null, int? votes = null)
        {
            return Db.Insert("insert into MeetingUsers (MeetingId, ParticipateId, SubmitDate, EffectiveMeetingAnswer, IsMeetingStartOnTimeAnswer, MeetingScore, MeetingRating, VoteResult, ParticpantRole) " +
                "values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, 'Attendee')", meeting, P[p], N(submitted), N(effective), N(onTime), N(score), N(rating), N(votes));
        }
    }

    /// <summary>
    /// One MeetingData serves every test here, so tests only add rows, and the added meetings use
    /// subjects outside T.
    /// </summary>
    public class MeetingTests : IClassFixture<MeetingData>
    {
        private readonly MeetingData d;

        public MeetingTests(MeetingData data) { d = data; }

        /// <summary>
        /// Signs a new Site in as a freshly created user with the password pw; the caller disposes
        /// it.
        /// </summary>
        private static Site SignedIn()
        {
            var site = new Site();
            site.SignIn(Site.NewUser("pw", true), "pw");
            return site;
        }

        private static JObject Json(Site site, string url) { return JObject.Parse(site.Page(url)); }

        /// <summary>
        /// Ids of the GridData rows, in the order the server returned them.
        /// </summary>
        private static int[] Ids(JObject grid) { return grid["GridData"].Select(r => (int)r["Id"]).ToArray(); }

        /// <summary>
        /// Downloads the response as a workbook and opens the worksheet with the given name.
        /// </summary>
        private static ExcelWorksheet Sheet(Site site, string url, string name)
        {
            return new ExcelPackage(new MemoryStream(site.Get(url).Content.ReadAsByteArrayAsync().Result)).Workbook.Worksheets[name];
        }

        /// <summary>
        /// One row's cells across the used width, as strings; empty cells give an empty string,
        /// since Convert.ToString of null returns one.
        /// </summary>
        private static string[] Row(ExcelWorksheet sheet, int row)
        {
            return Enumerable.Range(1, sheet.Dimension.Columns).Select(c => Convert.ToString(sheet.Cells[row, c].Value)).ToArray();
        }

        /// <summary>
        /// Takes the first tr whose markup contains rowText and returns the text of its plain td
        /// cells, inner tags stripped and trimmed. th cells and td tags with attributes are not
        /// matched, and First throws when no row holds the text.
        /// </summary>
        private static string[] Cells(string html, string rowText)
        {
            var row = Regex.Matches(html, "<tr>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>().First(m => m.Value.Contains(rowText)).Value;
            return Regex.Matches(row, "<td>(.*?)</td>", RegexOptions.Singleline).Cast<Match>().Select(m => Regex.Replace(m.Groups[1].Value, "<.*?>", "").Trim()).ToArray();
        }

        [Fact]
        public void MeetingsListShowsTheFilterFormAndItsSearchGivesTheMeetings()
        {
            using (var site = SignedIn())
            {
                // The route value must be echoed into the filter form's id field.
                var page = site.Page("Meeting/Index/" + d.T + "-x");
                foreach (var field in new[] { "id", "UId", "_Subject", "_OrganizerName", "_OrganizerEmail", "From", "To", "MeetingType", "IsCancelled", "IsRecurring", "IsWrapUpSent", "IsReportSent", "HasParticipate", "HasParticipateId", "HasParticipateName", "HasParticipateEmail" })
                    Assert.Contains("name=\"" + field + "\"", page);
                Assert.Contains("value=\"" + d.T + "-x\"", page);
                // Sorted by start, the order is B, C, A, then D, which starts tomorrow, so index 2
                // is A.
                var grid = Json(site, "Meeting/Search?SortColumn=StartDate&SortAsc=true&_Subject=" + d.T);
                Assert.Equal(new[] { d.B, d.C, d.A, d.D }, Ids(grid));
                var a = grid["GridData"][2];
                Assert.Equal(new[] { d.T + " d", d.Name(2), "Yes", "Group Meeting", "Sent", "Yes" },
                    new[] { a["Subject"], a["OrganizerName"], a["RecurringMeeting"], a["MeetingType"], a["WrapupStatus"], a["ReportStatus"] }.Select(v => (string)v));
            }
        }

        [Fact]
        public void EachMeetingFilterNarrowsTheRows()
        {
            // Pairs of a query and the letters of the meetings it must leave, in id order. For
            // example, id=T-x gives AC because A and C share that MeetingID, and the participant
            // id of p04 gives AB.
            var cases = new[]
            {
                "_OrganizerName=" + d.Name(3), "C", "_OrganizerEmail=" + d.Email(0), "B", "id=" + d.T + "-x", "AC", "UId=" + d.B, "B",
                "_Subject=" + d.T + " c", "B", "From=2024-01-04", "ACD", "To=2024-01-04", "BC", "IsCancelled=true", "B", "IsCancelled=false", "ACD",
                "IsRecurring=true", "AC", "MeetingType=0", "B", "MeetingType=1", "ACD", "MeetingType=2", "A", "IsWrapUpSent=true", "AD",
                "IsWrapUpSent=false", "BC", "IsReportSent=true", "A", "IsReportSent=false", "BCD", "HasParticipate=true&HasParticipateId=" + d.P[4], "AB",
                "HasParticipate=true&HasParticipateName=" + d.Name(6), "AC", "HasParticipate=true&HasParticipateEmail=" + d.Email(8), "AD"
            };
            using (var site = SignedIn())
                for (int i = 0; i < cases.Length; i += 2)
                {
                    // Maps each letter to its id through c - 'A', so AC becomes A's and C's ids;
                    // the query serves as the failure message.
                    var expected = cases[i + 1].Select(c => new[] { d.A, d.B, d.C, d.D }[c - 'A']).ToArray();
                    Assert.True(expected.SequenceEqual(Ids(Json(site, "Meeting/Search?" + cases[i] + "&SortColumn=Id&SortAsc=true&_Subject=" + d.T))), cases[i]);
                }
        }

        [Fact]
        public void EachSortableMeetingColumnSortsBothWays()
        {
            var ids = new[] { d.A, d.B, d.C, d.D };
            // For each column, the rank or value of A, B, C and D. Returned ids become these keys,
            // which must be ordinally sorted in the requested direction; the stable sort lets ties
            // come in any order. For WrapupStatus, C's missing form is _, which sorts before
            // closed, fa and fd, so ascending gives C, B, A, D.
            var keys = new[]
            {
                "Subject", "d c b a", "StartDate", "3 1 2 4", "EndDate", "2 3 1 4", "OrganizerName", "2 0 3 1", "Id", "1 2 3 4",
                "Status", "CONFIRMED CANCELLED TENTATIVE BUSY", "RecurringMeeting", "1 0 1 0", "MeetingType", "0 1 0 0",
                "WrapupStatus", "fa closed _ fd", "ReportStatus", "2 0 1 0"
            };
            using (var site = SignedIn())
                for (int i = 0; i < keys.Length; i += 2)
                    foreach (var asc in new[] { true, false })
                    {
                        var key = keys[i + 1].Split(' ');
                        var got = Ids(Json(site, "Meeting/Search?_Subject=" + d.T + "&SortColumn=" + keys[i] + "&SortAsc=" + asc)).Select(id => key[Array.IndexOf(ids, id)]).ToArray();
                        var sorted = asc ? got.OrderBy(k => k, StringComparer.Ordinal) : got.OrderByDescending(k => k, StringComparer.Ordinal);
                        Assert.True(got.Length == 4 && got.SequenceEqual(sorted), keys[i] + " " + asc + ": " + string.Join(",", got));
                    }
        }

        [Fact]
        public void SearchPagingGivesThePageAskedForAndTheTotals()
        {
            using (var site = SignedIn())
            {
                // Four rows at three per page make two pages, and the second holds only D, with
                // PageIndex 2. Json.NET reads integers as long, hence the casts.
                var grid = Json(site, "Meeting/Search?SortColumn=Id&SortAsc=true&RowsPerPage=3&PageIndex=2&_Subject=" + d.T);
                Assert.Equal(new[] { d.D }, Ids(grid));
                Assert.Equal(new long[] { 2, 4, 2 }, new[] { grid["PageIndex"], grid["TotalRowCount"], grid["TotalPages"] }.Select(v => (long)v));
                // Twelve participants sorted by name descending at five per page leave p01 and p00
                // on the third page.
                var people = Json(site, "Participate/Search?SortColumn=Name&SortAsc=false&RowsPerPage=5&PageIndex=3&_Name=" + d.T);
                Assert.Equal(new[] { d.P[1], d.P[0] }, Ids(people));
                Assert.Equal(new long[] { 12, 3 }, new[] { people["TotalRowCount"], people["TotalPages"] }.Select(v => (long)v));
            }
        }

        [Fact]
        public void MeetingDetailShowsItsFiguresAndItsParticipants()
        {
            using (var site = SignedIn())
            {
                // A's figures: 8 submissions from p00 to p07, the recurrence, the mail rates, the
                // state for its score 11.5, and the shares 8/12, 6/12 and 5/12. p11 is listed
                // though it never submitted, and D, with no report, has no final report section.
                var page = WebUtility.HtmlDecode(site.Page("Meeting/View/" + d.A));
                Assert.Contains("<th>Submissions</th><td>8</td>", page);
                Assert.Contains("<th>Recurring</th><td>Yes WEEKLY</td>", page);
                Assert.Contains("rate</th><td>50.0 %</td><th>Report open rate</th><td>30.0 %", page);
                Assert.Contains("state 5 <img src=\"https://portal.example/images/option_1/5.png\"", page);
                Assert.Contains("Completion 66.67 % | Got what they needed 50 % | Started on time 41.67 %", page);
                Assert.Contains(d.Name(11), page);
                Assert.DoesNotContain("Final report", site.Page("Meeting/View/" + d.D));
            }
        }

        [Fact]
        public void ParticipantsOfAMeetingShowTheirAnswers()
        {
            using (var site = SignedIn())
            {
                // p01's row: name, role, email, score 10.5, rating 2, submission time, one vote,
                // the two free-text answers, then two further cells.
                var row = Cells(site.Page("Meeting/ListMeetingParticipate/" + d.A), d.Name(1));
                Assert.Equal(new[] { d.Name(1), "Attendee", d.Email(1), "10.5", "2", "01/09/2024 11:01:00", "1", "Energized", "More time", "3", "" }, row);
            }
        }

        [Fact]
        public void SurveyResultShowsTheAnswersAndIWasntThere()
        {
            using (var site = SignedIn())
            {
                // p07 chose the not-there answer and p05 No. p01's vote count 1 comes from 1 % 3,
                // followed by the VoteRefId names joined with a comma and space.
                var page = WebUtility.HtmlDecode(site.Page("Meeting/ViewSurveyResult/" + d.Au[7]));
                Assert.Contains(d.T + " d Survey", page);
                Assert.Contains("start on time?</th><td>I wasn't there.</td>", page);
                Assert.Contains("start on time?</th><td>No</td>", site.Page("Meeting/ViewSurveyResult/" + d.Au[5]));
                Assert.Contains("Thumbs-up given (1)</th><td>" + d.Name(3) + ", " + d.Name(4), WebUtility.HtmlDecode(site.Page("Meeting/ViewSurveyResult/" + d.Au[1])));
            }
        }

        [Fact]
        public void ExportMeetingsGivesTheChosenColumnsOfTheFilteredMeetings()
        {
            using (var site = SignedIn())
            {
                // GridColumns repeats, once per chosen column, and the headers come back in that
                // order; ExportData answers with a JSON string, trimmed of its quotes, that names
                // the export to download.
                var fields = Site.Fields("_Subject", d.T, "SortColumn", "Id", "SortAsc", "true", "GridColumns", "Subject", "GridColumns", "Id", "GridColumns", "WrapupStatus");
                var session = site.Post("Meeting/ExportData", fields, "Meeting").Content.ReadAsStringAsync().Result.Trim('"');
                var sheet = Sheet(site, "Meeting/Export/" + session, "Meeting");
                // Rows come out one cell wider than the three columns, so each ends in an empty
                // cell. The participants sheet holds a header plus 12 rows for A, 2 for B, 3 for C
                // and 2 for D.
                Assert.Equal(new[] { "Subject", "Id", "WrapupStatus", "", d.T + " d", d.A.ToString(), "Sent", "" }, Row(sheet, 1).Concat(Row(sheet, 2)));
                Assert.Equal(new[] { "Sent", "Not Sent", "Not Sent", "Sent" }, Enumerable.Range(2, 4).Select(r => Row(sheet, r)[2]));
                Assert.Equal(new[] { 5, 1 + 12 + 2 + 3 + 2 }, new[] { sheet, sheet.Workbook.Worksheets["Meeting Particpants"] }.Select(w => w.Dimension.Rows));
            }
        }

        [Fact]
        public void ExportOneMeetingGivesItsParticipantsAnswers()
        {
            using (var site = SignedIn())
            {
                var sheet = Sheet(site, "Meeting/ExportMeetingDetails/" + d.A, "Meeting");
                var head = Row(sheet, 1).ToList();
                // A header plus A's twelve attendees; columns are found by header text, so their
                // order may change. p07's row carries A's type as Big Meeting, the not-there
                // answer, No and WEEKLY.
                Assert.Equal(13, sheet.Dimension.Rows);
                var row = Enumerable.Range(2, 12).Select(r => Row(sheet, r)).Single(r => r[head.IndexOf("ParticipateEmail")] == d.Email(7));
                Assert.Equal(new[] { d.T + " d", "Big Meeting", "I wasn't there.", "No", "WEEKLY" },
                    new[] { "MeetingTitle", "MeetingType", "MeetingStartOTimeAnswer", "EffectiveMeetingAnswer", "RecurringFrequancy" }.Select(c => row[head.IndexOf(c)]));
            }
        }

        [Fact]
        public void ResendWrapUpMailsTheSurveyLinkToTheParticipant()
        {
            using (var site = SignedIn())
            {
                // The resend answers true and leaves a mail file whose envelope line names p09;
                // Single fails on none or several. The mail holds D's subject and D's survey link
                // with p09's address after #email=.
                Assert.Equal("true", site.Post("Meeting/SendWrapUpToParticpant/" + d.D09, Site.Fields(), "Meeting").Content.ReadAsStringAsync().Result);
                var mail = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../.run/mail")).Select(File.ReadAllText).Single(m => m.StartsWith("X-Envelope-To: " + d.Email(9)));
                Assert.Contains("Subject: " + d.T + " a Survey", mail);
                Assert.Contains("href='https://forms.example/" + d.T + "-z#email=" + d.Email(9) + "'", mail);
            }
        }

        [Fact]
        public void ResendIsOfferedOnlyToWhoHasNotAnsweredAnOpenUpcomingMeeting()
        {
            // Two upcoming meetings, each with an unanswered p02: one cancelled and one with a
            // report. Only D shows a resend button, and only for D09, while A lies in the past.
            int cancelled = d.Meeting("x" + Guid.NewGuid(), 1, DateTime.Now.AddDays(1), 60, "CANCELLED", false, false, null, null, 2, "-e", null);
            int reported = d.Meeting("x" + Guid.NewGuid(), 1, DateTime.Now.AddDays(1), 60, "BUSY", false, false, null, 1000, 2, "-f", null);
            d.User(cancelled, 2, null);
            d.User(reported, 2, null);
            using (var site = SignedIn())
            {
                var buttons = new[] { d.A, d.D, cancelled, reported }.Select(id => string.Join(",", Regex.Matches(site.Page("Meeting/ListMeetingParticipate/" + id), "SendWrapUpToParticpant/(\\d+)").Cast<Match>().Select(m => m.Groups[1].Value)));
                Assert.Equal(new[] { "", d.D09.ToString(), "", "" }, buttons);
            }
        }

        [Fact]
        public void BarometerStateFollowsTheScoreBands()
        {
            // Pairs of a score and the state its meeting page must show. A's 11.5 shows 5, which
            // lies between 11.2 at 4 and 12.9 at 5. Each meeting gets its own Guid subject and one
            // attendee.
            var bands = new[] { 0m, 1, 8.2m, 1, 8.3m, 2, 9.4m, 2, 10m, 3, 11.2m, 4, 12.9m, 5, 14.4m, 6, 16m, 7 };
            using (var site = SignedIn())
                for (int i = 0; i < bands.Length; i += 2)
                {
                    int id = d.Meeting("x" + Guid.NewGuid(), 0, new DateTime(2024, 2, 1), 60, "CONFIRMED", false, false, null, null, 2, "-g" + i, bands[i]);
                    d.User(id, 0, null);
                    Assert.Contains(": state " + bands[i + 1] + " ", site.Page("Meeting/View/" + id));
                }
        }

        [Fact]
        public void FinalReportSharesAreOfAllTheParticipantsInPercent()
        {
            // Found by A's formId, the shares are 8, 6 and 5 of all 12 attendees, rounded to two
            // places.
            var a = new ManageMeetings().GetFinalReportData(d.T + "-fa");
            Assert.Equal(new[] { 66.67m, 50m, 41.67m }, new[] { a.MeetingCompletion, a.overallGetTheyNeed, a.overallMeetingStartOnTime });
        }

        [Fact]
        public void MeetingsDurationAndDayOfLastWeek()
        {
            // p04 attends A and B inside the range, so the minutes add to 30 + 25920, though B is
            // cancelled. DayOfLastWeek returns the given weekday of the previous Monday-to-Sunday
            // week, at midnight. From a Wednesday afternoon it gives the Monday nine days before,
            // and from a Sunday the Friday nine days before. From a Monday it gives the Sunday
            // just before.
            Assert.Equal(30 + 25920, new ManageMeetings().GetMeetingsDuration(d.P[4], new DateTime(2024, 1, 1), new DateTime(2024, 2, 1)));
            Assert.Equal(new DateTime(2024, 6, 3), ExtensionMethods.DayOfLastWeek(new DateTime(2024, 6, 12, 15, 0, 0), DayOfWeek.Monday));
            Assert.Equal(new DateTime(2024, 6, 7), ExtensionMethods.DayOfLastWeek(new DateTime(2024, 6, 16), DayOfWeek.Friday));
            Assert.Equal(new DateTime(2024, 6, 9), ExtensionMethods.DayOfLastWeek(new DateTime(2024, 6, 10), DayOfWeek.Sunday));
        }

        [Fact]
        public void ParticipantsListFiltersByNameAndEmail()
        {
            using (var site = SignedIn())
            {
                Assert.Contains("name=\"_Email\"", site.Page("Participate"));
                // The name filter for T p1 gives p10 and p11 in name order, and the email filter
                // gives p03 alone.
                Assert.Equal(new[] { d.P[10], d.P[11] }, Ids(Json(site, "Participate/Search?SortColumn=Name&SortAsc=true&_Name=" + d.T + " p1")));
                Assert.Equal(new[] { d.P[3] }, Ids(Json(site, "Participate/Search?SortColumn=Id&SortAsc=true&_Email=" + d.Email(3))));
            }
        }

        [Fact]
        public void ParticipantDetailShowsTheNewestStreakOfEachType()
        {
            using (var site = SignedIn())
            {
                var page = site.Page("Participate/View/" + d.P[1]);
                // The table shows p01's newest recognition value, 3 rather than 1, and the
                // organiser value 4. The meeting list links A but not B, which p01 reaches only
                // through a streak; the closing quote keeps B's id from matching a longer one.
                Assert.Contains("<h2>" + d.Name(1) + "</h2>\n<p>" + d.Email(1), page);
                Assert.Equal("3", Cells(page, "Recognation")[1]);
                Assert.Equal("4", Cells(page, "Organiser")[1]);
                var meetings = site.Page("Participate/ListParticipateMeeting/" + d.P[1]);
                Assert.Contains("Participate/ViewMeeting/" + d.A, meetings);
                Assert.DoesNotContain("Participate/ViewMeeting/" + d.B + "\"", meetings);
                Assert.Equal("/Meeting/View/" + d.A, site.Get("Participate/ViewMeeting/" + d.A).Headers.Location.ToString());
            }
        }

        [Fact]
        public void ExportAllMeetingsGivesEachMeetingWithItsPercentages()
        {
            using (var site = SignedIn())
            {
                var sheet = Sheet(site, "Participate/Export", "Meeting");
                var head = Row(sheet, 1).ToList();
                // A's row is found by its subject in the first column. Maximum attendance counts
                // all 12 attendees, and the percentages are 6/12, 8/12 and 5/12 rounded to whole
                // numbers.
                var a = Enumerable.Range(2, sheet.Dimension.Rows - 1).Select(r => Row(sheet, r)).Single(r => r[0] == d.T + " d");
                Assert.Equal(new[] { "Group Meeting [Big]", "12", "50%", "67%", "42%" },
                    new[] { "meetingType", "maximum_attendance_Count", "efMeeting", "completed_Count", "onTime" }.Select(c => a[head.IndexOf(c)]));
            }
        }

        [Fact]
        public void CreatePostGoesBackToTheList()
        {
            // Posting the create form with no fields redirects back to the meeting list.
            using (var site = SignedIn())
                Assert.Equal("/Meeting", site.Post("Meeting/Create", Site.Fields(), "Meeting").Headers.Location.ToString());
        }
    }
}
