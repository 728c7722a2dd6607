/*
 * Serves the meeting pages: a filtered and sorted meeting grid, a meeting detail view with survey
 * and report status, a participant list partial, a single survey result, two Excel exports and a
 * wrap-up resend. MeetingSearch is the one query builder, shared by the grid (Search) and the grid
 * export (Export). ExportData must run first: it parks the criteria and chosen columns in Session
 * under a generated key, and Export later reads them back by that key. Both exports pass their
 * rows to BuildGenericExcel, which reflects over the row type's properties and calls
 * FormatExcelFile; WriteExcelResponse then streams the workbook as an attachment.
 */
using DAL;
using KnowledgePicker.WordCloud.Layouts;
using Microsoft.AspNet.Identity.Owin;
using Models;
using Newtonsoft.Json;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using Portal.Entities;
using Portal.Extentions;
using Portal.Handlers;
using Portal.Helpers;
using Portal.Models;
using Portal.UISC;
using Portal.ViewModels;
using Portals.Models;
using Portals.Models.ManageForm;
using RestSharp;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;

namespace Portal.Controllers
    {
    /// <summary>
    /// Every action in the controller requires an authenticated user.
    /// </summary>
    [Authorize]
    public class MeetingController : Controller
    {
        /// <summary>
        /// Each unit of work is built on its own new Entity context, separate from db below. An
        /// entity loaded through one of them is not tracked by the others.
        /// </summary>
        private readonly IUnitOfWork<Meeting> _unitOfWork = new UnitOfWork<Meeting>(new Entity("Entity"), "");
        private readonly IUnitOfWork<Participate> _ParticipateunitOfWork = new UnitOfWork<Participate>(new Entity("Entity"), "");
        private readonly IUnitOfWork<MeetingUser> _ParticipateMeetingunitOfWork = new UnitOfWork<MeetingUser>(new Entity("Entity"), "");
        private readonly IUnitOfWork<Streak> _StreakunitOfWork = new UnitOfWork<Streak>(new Entity("Entity"), "");
        /// <summary>
        /// Direct context used for joins and lookups that the unit-of-work wrappers are not used
        /// for here.
        /// </summary>
        private Entity db = new Entity("Entity");

        // GET: Meeting

        public ActionResult Index(string id)
        {
            ViewBag.ID = id;
            return View();
        }

        // GET: Search and Paging Results
        public JsonResult Search(MeetingSC sc, string id)
        {
            // The route id overwrites any MeetingID filter sent inside sc. A null or empty id
            // turns that filter off.
            sc._MeetingID = id;
            var q = MeetingSearch(sc);

            // The sorted query, the criteria and a projection into MeetingModel are handed to
            // GridResult, and the result is serialized through JsonNetResult.
            var g = new GridResult<Meeting, MeetingModel>(q, sc, o => new MeetingModel(o));

            return new JsonNetResult().Return(g);
        }

        /// <summary>
        /// Builds the meeting query from the criteria by chaining one Where per filter that is set,
        /// then one ordering. A null sc becomes a default MeetingSC. From, To and IsOneToOne are
        /// written back onto the passed object, so a caller holding the same sc sees the changed
        /// values afterwards. SortColumn must be non-null, because it is lowered without a check.
        /// </summary>
        private IQueryable<Meeting> MeetingSearch(MeetingSC sc)
        {
            if (sc == null)
                sc = new MeetingSC();
            // "0" sets IsOneToOne to true and any other value sets it to false. A null MeetingType
            // leaves it null, so the one-to-one filter below is skipped. Type "2" therefore also
            // means not one-to-one.
            sc.IsOneToOne = sc.MeetingType?.Equals("0");
            IQueryable<Meeting> q;

            if (sc.HasParticipate)
            {
                // Starts from MeetingUsers rows so the participant filters can narrow them, then
                // maps each remaining row to its meeting. A meeting with two matching participants
                // comes out twice.
                var persons = db.MeetingUsers.AsQueryable();

                if (sc.HasParticipateId != null)
                {
                    persons = persons.Where(o => o.ParticipateId == sc.HasParticipateId);
                }

                if (!string.IsNullOrEmpty(sc.HasParticipateName))
                {
                    persons = persons.Where(o => o.Participate.Name.Contains(sc.HasParticipateName));
                }

                if (!string.IsNullOrEmpty(sc.HasParticipateEmail))
                {
                    persons = persons.Where(o => o.Participate.Email.Contains(sc.HasParticipateEmail));
                }
                //joining between participate and meeting
                q = persons.Join(db.Meetings, meetingUser => meetingUser.MeetingId, meeting => meeting.Id, (meetingUser, meeting) => meeting).AsQueryable();
            }
            else
            {
                q = db.Meetings.AsQueryable();
            }

            if (!string.IsNullOrEmpty(sc._OrganizerName))
            {
                // The organizer filters drop every meeting that has no organizer Participate.
                q = q.Where(m => m.Participate != null && m.Participate.Name.Contains(sc._OrganizerName));
            }

            if (!string.IsNullOrEmpty(sc._OrganizerEmail))
            {
                q = q.Where(m => m.Participate != null && m.Participate.Email.Contains(sc._OrganizerEmail));
            }

            if (!string.IsNullOrEmpty(sc._MeetingID))
            {
                q = q.Where(m => m.MeetingID.Contains(sc._MeetingID));
            }

            if (sc.UId != 0)
            {
                // Matches the Id as text, so UId 12 also matches Ids 112 and 1203.
                q = q.Where(m => m.Id.ToString().Contains(sc.UId.ToString()));
            }

            if (!string.IsNullOrEmpty(sc._Subject))
            {
                q = q.Where(m => m.Subject.Contains(sc._Subject));
            }

            if (sc.From != null)
            {
                // Unless From falls on today's UTC date, it is moved to midnight of the next day.
                // The filter is a strict "greater than". For example, From on day D at 10:00
                // becomes D+1 00:00, so only meetings starting after that midnight remain.
                if (DateTime.Parse(sc.From.ToString()).Date.ToString() != DateTime.UtcNow.Date.ToString())
                {
                    sc.From = sc.From.Value.AddDays(1).Date;
                }

                q = q.Where(m => m.StartDate > DbFunctions.TruncateTime(sc.From));
            }

            if (sc.To != null)
            {
                // To is moved to midnight two days after its date, with a strict "less than". For
                // a To on day D, meetings starting any time up to the end of D+1 are kept.
                sc.To = sc.To.Value.Date.AddDays(2);
                q = q.Where(m => m.StartDate < DbFunctions.TruncateTime(sc.To));
            }

            if (sc.IsCancelled != null)
            {
                // Status is compared case-insensitively with "cancelled". A null Status counts as
                // not cancelled.
                q = q.Where(m => (m.Status != null && m.Status.ToLower() == "cancelled") == sc.IsCancelled);
            }

            if ((sc.IsRecurring != null))
            {
                // A null RecurringMeeting or isFewParticpants value counts as false, so it matches
                // a "false" filter.
                q = q.Where(m => (m.RecurringMeeting ?? false) == sc.IsRecurring);
            }

            if ((sc.IsOneToOne != null))
            {
                q = q.Where(m => (m.isFewParticpants ?? false) == sc.IsOneToOne);
            }

            if (!string.IsNullOrEmpty(sc.MeetingType) && sc.MeetingType.Equals("2"))
            {
                // For type "2", only meetings with more than 10 MeetingUsers rows are kept.
                // IsOneToOne is already false at this point, so such meetings must also not be
                // flagged as few-participant.
                q = (from x in q
                        join meetingUsersResult in db.MeetingUsers.AsEnumerable()
                        on x.Id equals meetingUsersResult.MeetingId into groups
                        where groups.Count() > 10
                        select x);
            }

            if (sc.IsWrapUpSent != null)
            {
                // A wrap-up counts as sent when formId is non-empty and is not "closed" in any
                // letter case.
                q = q.Where(m => (string.IsNullOrEmpty(m.formId) || m.formId.ToLower() == "closed") != sc.IsWrapUpSent);
            }

            if (sc.IsReportSent != null)
            {
                // The same finalcamaginId == 1000 test is labelled ReportStatus in the exports.
                q = q.Where(m => (m.finalcamaginId == 1000) == sc.IsReportSent);
            }

            // Unknown column names fall back to StartDate ascending, and this holds in both the
            // ascending and the descending branch.
            if (sc.SortAsc)
            {
                switch (sc.SortColumn.ToLower())
                {
                    case "subject":
                        q = q.OrderBy(m => m.Subject);
                        break;
                    case "startdate":
                        q = q.OrderBy(m => m.StartDate);
                        break;
                    case "enddate":
                        q = q.OrderBy(m => m.EndDate);
                        break;
                    case "organizername":
                        q = q.OrderBy(m => m.Participate.Name);
                        break;
                    case "id":
                        q = q.OrderBy(m => m.Id);
                        break;
                    case "status":
                        q = q.OrderBy(m => m.Status);
                        break;
                    case "recurringmeeting":
                        q = q.OrderBy(m => m.RecurringMeeting);
                        break;
                    case "meetingtype":
                        q = q.OrderBy(m => m.isFewParticpants);
                        break;
                    case "wrapupstatus":
                        q = q.OrderBy(m => m.formId);
                        break;
                    case "reportstatus":
                        q = q.OrderBy(m => m.finalcamaginId);
                        break;
                    default:
                        q = q.OrderBy(m => m.StartDate);
                        break;
                }
            }
            else
            {
                switch (sc.SortColumn.ToLower())
                {
                    case "subject":
                        q = q.OrderByDescending(m => m.Subject);
                        break;
                    case "startdate":
                        q = q.OrderByDescending(m => m.StartDate);
                        break;
                    case "enddate":
                        q = q.OrderByDescending(m => m.EndDate);
                        break;
                    case "organizername":
                        q = q.OrderByDescending(m => m.Participate.Name);
                        break;
                    case "id":
                        q = q.OrderByDescending(m => m.Id);
                        break;
                    case "status":
                        q = q.OrderByDescending(m => m.Status);
                        break;
                    case "recurringmeeting":
                        q = q.OrderByDescending(m => m.RecurringMeeting);
                        break;
                    case "meetingtype":
                        q = q.OrderByDescending(m => m.isFewParticpants);
                        break;
                    case "wrapupstatus":
                        q = q.OrderByDescending(m => m.formId);
                        break;
                    case "reportstatus":
                        q = q.OrderByDescending(m => m.finalcamaginId);
                        break;
                    default:
                        q = q.OrderBy(m => m.StartDate);
                        break;
                }
            }
            return q;
        }

        /// <summary>
        /// Fills the detail page: the meeting, recurrence data, open rates, barometer band, final
        /// report figures, and the wrap-up and final-report flags. The meeting must exist, because
        /// its fields are read without a null check.
        /// </summary>
        public ActionResult View(int id)
        {
            ViewBag.submisstions = _ParticipateMeetingunitOfWork.DoWork.List(c => c.MeetingId == id && c.SubmitDate != null).Count();

            var MeetingModel = new View_MeetingModel();
            MeetingModel.Meeting = _unitOfWork.DoWork.Find(id);
            var RecurringModel = db.RecurringMeetings.FirstOrDefault(c => c.MeetingId == id);
            // More than one Meeting row sharing the same MeetingID marks a series. The recurrence
            // record is then taken from the instance with the earliest StartDate, not from this
            // one.
            ViewBag.ISRecurringByMeetingid = _unitOfWork.DoWork.Count(c => c.MeetingID == MeetingModel.Meeting.MeetingID) > 1;
            if (ViewBag.ISRecurringByMeetingid)
            {
                var OriginalInstance = _unitOfWork.DoWork.List(c => c.MeetingID == MeetingModel.Meeting.MeetingID).OrderBy(c => c.StartDate).FirstOrDefault();
                RecurringModel = db.RecurringMeetings.FirstOrDefault(c => c.MeetingId == OriginalInstance.Id);
            }

            // RecurringObject is set only when a record was found, so the view must handle its
            // absence.
            if (RecurringModel.IsNotNull())
            {
                ViewBag.RecurringObject = RecurringModel;
            }

            ViewBag.WrapupOpenRate = Models.ManageReports.StretchMeetingWrapUPOpenRate(id);
            ViewBag.ReportOpenRate = Models.ManageReports.StretchMeetingReportOpenRate(id);

            //Barometer 

            string state = GetBarometerStateImage(MeetingModel.Meeting.MeetingOverAllScore.GetValueOrDefault());
            // A null overall score counts as 0, giving band "1". A score outside 0 to 16 yields an
            // empty band name, which then appears in the image path as is.
            ViewBag.StatesNumber = state;
            ViewBag.BarImage = "https://portal.example/images/option_1/" + state + ".png";

            // Final report figures are loaded only when formId is set and finalcamaginId is 1000.
            // In every other case the three values are zero.
            if (!string.IsNullOrEmpty(MeetingModel.Meeting?.formId))
            {
                if (MeetingModel.Meeting.finalcamaginId == 1000)
                {
                    FinalResultModel Model = new ManageMeetings().GetFinalReportData(MeetingModel.Meeting.formId);
                    ViewBag.MeetingCompletion = Model.MeetingCompletion;
                    ViewBag.WhatTheyNeed = Model.overallGetTheyNeed;
                    ViewBag.overallMeetingStartOnTime = Model.overallMeetingStartOnTime;
                }
                else
                {
                    ViewBag.MeetingCompletion = 0;
                    ViewBag.WhatTheyNeed = 0;
                    ViewBag.overallMeetingStartOnTime = 0;
                }
            }
            else
            {
                ViewBag.MeetingCompletion = 0;
                ViewBag.WhatTheyNeed = 0;
                ViewBag.overallMeetingStartOnTime = 0;
            }


            var participates = db.MeetingUsers.Where(c => c.MeetingId == id);
            List<MeetingUser> meetingUsersWithSubmited = participates.Where(c => c.SubmitDate != null).ToList();
            // Unlike the query above, this one loads all participants, whether or not they have
            // submitted.
            List<MeetingUser> meetingUsersALL = db.MeetingUsers.Where(c => c.MeetingId == id).ToList();

            // The wrap-up flag needs at least two submissions.
            ViewBag.wrapup = meetingUsersWithSubmited.Count < 2 ? false : true;

            ViewBag.finalreport = false;

            // With every participant submitted, including the zero-participant case where 0 equals
            // 0, only the report marker decides. Otherwise two or more submissions and an end time
            // more than 30 minutes in the past are also needed. For example: 5 participants, 3
            // submitted, the meeting ended 40 minutes ago and finalcamaginId is 1000, so the flag
            // is true.
            if (meetingUsersALL.Count == meetingUsersWithSubmited.Count)
            {
                if (MeetingModel.Meeting.finalcamaginId == 1000)
                {
                    ViewBag.finalreport = true;
                }
            }
            else
            {
                if (meetingUsersWithSubmited.Count >= 2)
                {
                    // EnddateUTC must have a value whenever this branch is reached.
                    if (MeetingModel.Meeting.EnddateUTC.Value.AddMinutes(30) < DateTime.UtcNow)
                    {
                        if (MeetingModel.Meeting.finalcamaginId == 1000)
                        {
                            ViewBag.finalreport = true;
                        }
                    }
                }
            }

            return View(MeetingModel);
        }

        /// <summary>
        /// Builds the participant rows for the _participates partial, including each person's
        /// streak value and whether a resend is offered.
        /// </summary>
        public ActionResult ListMeetingParticipate(int id)
        {
            var participates = _ParticipateMeetingunitOfWork.DoWork.List(c => c.MeetingId == id);
            var StreakModel = _StreakunitOfWork.DoWork.List(c => c.MeetingId == id);
            // A meeting is returned only if it is not "CANCELLED" (exact case), has no final
            // report marker, and starts later than the server's local now. Otherwise it is null
            // and resending is off for everyone.
            var MeetingModel = _unitOfWork.DoWork.List(c => c.Id == id && c.Status != "CANCELLED" && c.finalcamaginId != 1000 && c.StartDate > DateTime.Now).FirstOrDefault();
            // Resending stays open until 30 minutes after the UTC end time.
            bool timeResend = (MeetingModel != null ? MeetingModel.EnddateUTC.Value.AddMinutes(30) > DateTime.UtcNow : false);
            // A participant with no Streak row gets 0. Resend is true only while the window is
            // open and that participant has no SubmitDate, because a null SubmitDate prints as an
            // empty string.
            var model = participates.Select(c => new ParticipateViewModel
            {
                ParticpantRole = c.ParticpantRole,
                Email = c.Participate.Email,
                MeetingScore = c.MeetingScore ?? 0,
                Id = c.Id,
                Name = c.Participate.Name,
                Rating = c.MeetingRating ?? 0,
                SubmitDate = c.SubmitDate,
                VoteResult = c.VoteResult ?? 0,
                MeetingFeelingAnswer = c.MeetingFeelingAnswer,
                MissingAnswer = c.MissingMeetingAnswer,
                RecognationStreaks = StreakModel.FirstOrDefault(x => (x.ParticipateId == c.ParticipateId.Value))?.Value ?? 0,
                Resend = (timeResend && string.IsNullOrEmpty(c.SubmitDate.ToString()) ? true : false)
            }).OrderByDescending(c => c.SubmitDate).ToList();
            return PartialView("_participates", model);
        }

        /// <summary>
        /// Id is a MeetingUser id. A matching row must exist, because MeetingId is read from it
        /// without a check.
        /// </summary>
        public ActionResult ViewSurveyResult(int Id)
        {
            var MeetingUserModel = _ParticipateMeetingunitOfWork.DoWork.FirstOrDefault(c => c.Id == Id);
            var MeetingModel = _unitOfWork.DoWork.Find(MeetingUserModel.MeetingId);
            // The model's Id carries the ParticipateId, not the MeetingUser id used to look the
            // row up. VoteRefId is split on commas into a list, and null gives an empty list. The
            // start-on-time answer is shown only when it is a non-empty substring of "YesNo", such
            // as "Yes" or "No". Otherwise the fixed fallback text is shown.
            var model = new ParticipateViewModel
            {
                Id = MeetingUserModel.ParticipateId.Value,
                Email = MeetingUserModel.Participate.Email,
                MeetingScore = MeetingUserModel.MeetingScore ?? 0,
                Name = MeetingUserModel.Participate.Name,
                Rating = MeetingUserModel.MeetingRating ?? 0,
                SubmitDate = MeetingUserModel.SubmitDate,
                ReminderDate = MeetingUserModel.ReminderDate,
                VoteResult = MeetingUserModel.VoteResult ?? 0,
                EffectiveMeetingAnswer = MeetingUserModel.EffectiveMeetingAnswer,
                MissingAnswer = MeetingUserModel.MissingMeetingAnswer,
                VoteRefIds = (MeetingUserModel.VoteRefId?.Split(',').ToList()) ?? new List<string>(),
                MeetingStartOTimeAnswer = (string.IsNullOrEmpty(MeetingUserModel.IsMeetingStartOnTimeAnswer) || !"YesNo".Contains(MeetingUserModel.IsMeetingStartOnTimeAnswer)) ? "I wasn't there." : MeetingUserModel.IsMeetingStartOnTimeAnswer,
                Is1To1 = MeetingModel.isFewParticpants.HasValue ? MeetingModel.isFewParticpants.Value : false,
                DoYouKnowMeetingKindAnswer1to1 = MeetingUserModel.DoYouKnowMeetingKindAnswer1to1,
                MeetingAdvanceAnswer1to1 = MeetingUserModel.MeetingAdvanceAnswer1to1,
                OtherMeetingKindAnswer1to1 = MeetingUserModel.OtherMeetingKindAnswer1to1,
                OtherMeetingAdvanceAnswer1to1 = MeetingUserModel.OtherMeetingAdvanceAnswer1to1,
                MeetingKindAnswer1to1 = MeetingUserModel.MeetingKindAnswer1to1,
                QuestionsNotAnswerAnswer1to1 = MeetingUserModel.QuestionsNotAnswerAnswer1to1,
                MeetingFeelingAnswer = MeetingUserModel.MeetingFeelingAnswer,
                TypeFormAccessToken = MeetingUserModel.TypeFormToken,
                TypeFormNetworkId = MeetingUserModel.TypeFormNetworkId,
                TypeFormUserAgent = MeetingUserModel.TypeFormAgent,

            };


            ViewBag.MeetingSubject = MeetingModel.Subject + " Survey ";
            ViewBag.MeetingId = MeetingModel.Id;

            return View(model);
        }

        /// <summary>
        /// Maps a score to a band name from "1" to "7". Each band has an exclusive lower and an
        /// inclusive upper bound, except band 1, which includes 0. For example, 9.0 gives "2", 10
        /// gives "3", 10.01 gives "4", and negative values or values above 16 give "".
        /// </summary>
        private string GetBarometerStateImage(decimal val)
        {
            string ScoreStatus = "";

            if (val >= 0 && val <= 8.2M)
            {
                ScoreStatus = "1";
            }

            if (val > 8.2M && val <= 9.4M)
            {
                ScoreStatus = "2";
            }

            if (val > 9.4M && val <= 10)
            {
                ScoreStatus = "3";
            }

            if (val > 10 && val <= 11.2M)
            {
                ScoreStatus = "4";
            }

            if (val > 11.2M && val <= 12.9M)
            {
                ScoreStatus = "5";
            }

            if (val > 12.9M && val <= 14.4M)
            {
                ScoreStatus = "6";
            }

            if (val > 14.4M && val <= 16)
            {
                ScoreStatus = "7";
            }

            return ScoreStatus;
        }

        // POST: Meeting/Create
        [HttpPost]
        public ActionResult Create(FormCollection collection)
        {
            // Always redirects to Index. The posted collection is not read.
            try
            {
                return RedirectToAction("Index");
            }
            catch
            {
                return View();
            }
        }

        /// <summary>
        /// First step of the grid export. It stores the criteria and columns in Session and returns
        /// the generated name, which the client passes to Export as its id. The entries are not
        /// removed afterwards.
        /// </summary>
        public JsonResult ExportData(MeetingSC sc, List<string> GridColumns)
            {
            var sessionName = string.Format("Session_{0}", Guid.NewGuid().ToString());

            Session.Add(string.Format("SC_{0}", sessionName), sc);
            Session.Add(string.Format("GridColumns_{0}", sessionName), GridColumns);

            return Json(sessionName);
            }

        /// <summary>
        /// Second step of the grid export. It rebuilds the grid query from the stored criteria and
        /// writes a two-sheet workbook. A missing Session entry yields a null sc, which
        /// MeetingSearch replaces with defaults.
        /// </summary>
        public void Export(string id)
            {
            var sc = (MeetingSC)Session[string.Format("SC_{0}", id)];
            var GridColumns = (List<string>)Session[string.Format("GridColumns_{0}", id)];
            var q = MeetingSearch(sc);

            // One row per meeting. Its property names are what GridColumns is matched against in
            // BuildGenericExcel.
            var meetingsqeury = q.Select(c => new
                {
                Id = c.Id,
                Subject = c.Subject,
                Status = c.Status,
                Duration = c.Duration,
                StartDate = c.StartDate,
                EndDate = c.EndDate,
                timeZone = c.timeZone,
                MailDate = c.MailDate,
                Location = c.Location,
                MeetingID = c.MeetingID,
                Organizer = c.Participate.Email,
                RecurringInterval = c.RecurringInterval,
                RecurringFrequancy = c.RecurringFrequancy,
                RecurringMeeting = c.RecurringMeeting == true ? "Yes" : "No",
                MeetingType = c.isFewParticpants == true ? "1:1 Meeting" : "Group Meeting",
                WrapupStatus = string.IsNullOrEmpty(c.formId) || c.formId.ToLower() == "closed" ? "Not Sent" : "Sent",
                ReportStatus = c.finalcamaginId == 1000 ? "Yes" : "No",
                OrganizerName = (c.Participate == null) ? "" : c.Participate.Name,
                ServiceEmail = c.ServiceEmail
                }).ToList();


            // Joins the same filtered meetings to their users, giving one row per meeting
            // participant. This sheet ignores GridColumns and lists every property.
            var meetingUsersqeury = q.Join(db.MeetingUsers, meeting => meeting.Id, meetingUser => meetingUser.MeetingId, (meeting, meetingUser) => new
            {
                MeetingTitle = meeting.Subject,
                MeetingID = meeting.Id,
                ParticipateID = meetingUser.Participate.Id,
                ParticipateName = meetingUser.Participate.Name,
                ParticipateEmail = meetingUser.Participate.Email,
                SubmitDate = meetingUser.SubmitDate,
                ReminderDate = meetingUser.ReminderDate,
                Recognized = meetingUser.VoteRefId,
                MeetingRating = meetingUser.MeetingRating,
                IsAttendMeeting = meetingUser.IsInMeeting.HasValue && meetingUser.IsInMeeting.Value ? "Attend" : "Not Attend",
                Organizer = meetingUser.IsOrganizer == true ? "Yes" : "No",
                Streaks = meetingUser.VoteResult,
                ServiceEmail = meeting.ServiceEmail,

            }).ToList();


            // The package lives only for this request. WriteExcelResponse ends the response inside
            // this block.
            using (ExcelPackage package = new ExcelPackage())
                {
                BuildGenericExcel(package, meetingsqeury, "Meeting", GridColumns);
                BuildGenericExcel(package, meetingUsersqeury, "Meeting Particpants");

                WriteExcelResponse(package, "STRETCH");
                }
            }

        /// <summary>
        /// Writes a single sheet with one row per participant of the meeting. The meeting's own
        /// fields are repeated on every row.
        /// </summary>
        public void ExportMeetingDetails(int id)
            {

            var meetingObject = _unitOfWork.DoWork.Find(id);
            var meetingUsers = _ParticipateMeetingunitOfWork.DoWork.List(c => c.MeetingId == id);

            var StreakModel = _StreakunitOfWork.DoWork.List(c => c.MeetingId == id);
            // As in View, the recurrence record comes from the earliest-starting instance that
            // shares this MeetingID.
            var originalMeeting = _unitOfWork.DoWork.List(c => c.MeetingID == meetingObject.MeetingID).OrderBy(c => c.StartDate).FirstOrDefault();
            var RecurringModel = db.RecurringMeetings.FirstOrDefault(c => c.MeetingId == originalMeeting.Id);
            // Holding the list as dynamic makes the BuildGenericExcel call below bind at run time,
            // with T inferred as the anonymous row type.
            dynamic meetingDetails = null;

            // Dates and times are written as preformatted strings. MeetingType maps MeetingtypeId
            // 1 and 2, and anything else, including null, becomes "Big Meeting". Time_Rating and
            // Context_Rating are always empty columns.
            meetingDetails = meetingUsers.OrderByDescending(c => c.SubmitDate).Select(c => new
                {
                    SurveyId = c.Id,
                    MeetingTitle = meetingObject.Subject,
                    MeetingID = meetingObject.Id,
                    MeetingType = meetingObject.MeetingtypeId == 1 ? "One To One" : meetingObject.MeetingtypeId == 2 ? "Group Meeting" : "Big Meeting",
                    StartDate = meetingObject.StartDate.Value.ToString("MM-dd-yyyy"),
                    EndDate = meetingObject.EndDate.Value.ToString("MM-dd-yyyy"),
                    StartTime = meetingObject.StartDate.Value.ToString("HH:mm"),
                    EndTime = meetingObject.EndDate.Value.ToString("HH:mm"),
                    Duration = meetingObject.Duration,
                    TimeZone = meetingObject.timeZone,
                    OrganizerMail = meetingObject.Participate.Email,
                    OrganizerName = meetingObject.Participate.Name,
                    MeetingStatus = meetingObject.Status,
                    Location = meetingObject.Location,
                    WrapupStatus = meetingObject.formId != null ? "Sent" : "Not Sent",
                    ReportStatus = (meetingObject.finalcamaginId != null && meetingObject.finalcamaginId == 1000 ? "SENT" : "NOT SENT"),

                    RecurringMeeting = (meetingObject.RecurringMeeting.HasValue && meetingObject.RecurringMeeting.Value) ? "Yes" : "No",
                    RecurringFrequancy = (RecurringModel?.Frequancy ?? ""),
                    OverallStretch = meetingObject.MeetingOverAllScore,
                    ParticipateID = c.ParticipateId,
                    ParticipateEmail = c.Participate.Email,
                    ParticipateName = c.Participate.Name,
                    ParticipantRole = c.ParticpantRole,
                    SubmitDate = c.SubmitDate.HasValue ? c.SubmitDate.Value.ToString("MM-dd-yyyy") : "",
                    ReminderDate = c.ReminderDate.HasValue ? c.ReminderDate.Value.ToString("MM-dd-yyyy") : "",
                    NetworkId = c.TypeFormNetworkId,
                    VoteRefId = c.VoteRefId,
                    VoteResult = c.VoteResult ?? 0,
                    MeetingStartOTimeAnswer = c.IsMeetingStartOnTimeAnswer,
                    EffectiveMeetingAnswer = c.EffectiveMeetingAnswer,
                    MeetingFeelingAnswer = c.MeetingFeelingAnswer,
                    MissingAnswer = c.MissingMeetingAnswer,
                    SurveyAnswer1to1 = c.MeetingAdvanceAnswer1to1,
                    Answer1to1 = c.MeetingKindAnswer1to1,
                    Other1to1 = c.OtherMeetingAdvanceAnswer1to1,
                    OtherAnswer1to1 = c.OtherMeetingKindAnswer1to1,
                    QuestionsNotAnswerAnswer1to1 = c.QuestionsNotAnswerAnswer1to1,
                    RecognationStreaks = StreakModel.FirstOrDefault(x => (x.ParticipateId == c.ParticipateId.Value))?.Value ?? 0,
                    Submission_Date = c.SubmitDate.HasValue ? c.SubmitDate.Value.ToString("HH:mm") : "",
                    Reminder_Date = c.ReminderDate.HasValue ? c.ReminderDate.Value.ToString("HH:mm") : "",
                    Time_Rating = "",
                    Context_Rating = "",
                    ServiceEmail = meetingObject.ServiceEmail,
                    PeopleRating = c.EffectiveMeetingAnswer,
                    SoberRating = c.MeetingScore
                }).ToList();


            using (ExcelPackage package = new ExcelPackage())
                {
                // With no column list, every property becomes a column, in declaration order.
                BuildGenericExcel(package, meetingDetails, "Meeting", null);
                WriteExcelResponse(package, "STRETCH MEETING - " + meetingObject.Subject);
                }


            }

        /// <summary>
        /// Adds one worksheet with headers in row 1 and data from row 2, then applies
        /// FormatExcelFile. With a column list, only the matching readable properties are written,
        /// in the list's order. Names that match no property are dropped.
        /// </summary>
        private ExcelPackage BuildGenericExcel<T>(ExcelPackage package, IEnumerable<T> query,
                      string ReportName, List<string> gridCols = null) where T : class
            {
                    var worksheet = package.Workbook.Worksheets.Add(ReportName);
                    int columnIndex = 1;
                    if (gridCols != null && gridCols.Count > 0)
                        {
                        // For example, gridCols ["Subject","Id","Foo"] gives the columns Subject
                        // and then Id. Foo matches no property and is dropped.
                        var props = typeof(T)
                                      .GetProperties()
                                      .Where(o => o.CanRead && gridCols.Contains(o.Name))
                                       .OrderBy(o => gridCols.IndexOf(o.Name)).ToArray();

                        var dt = new DataTable(typeof(T).Name);

                        foreach (var propertyInfo in props)
                            {
                            worksheet.Cells[1, columnIndex].Value = propertyInfo.Name;

                            if (propertyInfo.PropertyType == typeof(DateTime) || propertyInfo.PropertyType == typeof(DateTime?))
                                worksheet.Column(columnIndex).Style.Numberformat.Format = "mm-dd-yyyy";

                            // A DataColumn added without a type is typed as string, so these
                            // values reach the sheet as text.
                            dt.Columns.Add(propertyInfo.Name);
                            columnIndex++;
                            }


                        foreach (var item in query.ToList())
                            {

                            var values = new object[props.Length];
                            for (var i = 0; i < props.Length; i++)
                                {
                                values[i] = props[i].GetValue(item, null);
                                }

                            dt.Rows.Add(values);
                            }

                        // The header row is written by hand above, so the table is loaded without
                        // its own header.
                        worksheet.Cells[2, 1].LoadFromDataTable(dt, false);

                        }
                    else
                        {
                        PropertyInfo[] prop = typeof(T).GetProperties();
                        foreach (var property in prop)
                            {
                            if (property.CanRead)
                                worksheet.Cells[1, columnIndex].Value = property.Name;

                            if (property.PropertyType == typeof(DateTime) || property.PropertyType == typeof(DateTime?))
                                worksheet.Column(columnIndex).Style.Numberformat.Format = "mm-dd-yyyy";


                            // The index advances for every property, readable or not, so the
                            // headers stay aligned with the columns LoadFromCollection writes.
                            columnIndex++;
                            }

                        worksheet.Cells[2, 1].LoadFromCollection<T>(query);
                        }

                    FormatExcelFile(worksheet);

                    return package;
            }



        /// <summary>
        /// Replaces anything already buffered in the response with the workbook, sent as an .xlsx
        /// attachment named from filename.
        /// </summary>
        private void WriteExcelResponse(ExcelPackage package, string filename)
            {
            using (var memoryStrem = new MemoryStream())
                {
                Response.Clear();
                Response.ClearHeaders();
                Response.ClearContent();
                Response.AddHeader("Content-Type", "application/Excel");
                Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                Response.AddHeader("content-disposition", "attachment; filename=\"" + filename + ".xlsx\"");

                package.SaveAs(memoryStrem);
                // The package is saved to memory first, then copied to the output stream.
                memoryStrem.WriteTo(Response.OutputStream);
                Response.Flush();
                // Response.End stops the request here, so nothing after a call to this method
                // runs.
                Response.End();
                }
            }

        private void WriteExcelResponse(ExcelPackage package, string filename, bool zip)
            {
            using (var memoryStrem = new MemoryStream())
                {
                Response.Clear();
                Response.ClearHeaders();
                Response.ClearContent();
                Response.AddHeader("Content-Type", "application/Excel");
                Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                Response.AddHeader("content-disposition", "attachment; filename=\"" + filename + ".xlsx\"");

                package.SaveAs(memoryStrem);
                memoryStrem.WriteTo(Response.OutputStream);
                Response.Flush();
                Response.End();
                }
            }

        /// <summary>
        /// Applies layout to the whole sheet: widths fitted to content, every cell centered, and
        /// the header row in bold.
        /// </summary>
        private void FormatExcelFile(ExcelWorksheet excelWorksheet)
            {
                   excelWorksheet.Cells.AutoFitColumns();

                    excelWorksheet.Cells.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    excelWorksheet.Cells.Style.VerticalAlignment = ExcelVerticalAlignment.Center;


                    excelWorksheet.Row(1).Style.Font.Bold= true;
            }

        [HttpPost]
        public JsonResult SendWrapUpToParticpant(int id)
            {
                // Returns the ReSend result as JSON. The helper is disposed when the using block
                // ends.
                bool done = false;
                using (IManageTypeForm typeForm = new ManageTypeForm())
                    {
                    done = typeForm.ReSend(id, true);
                    }

            return Json(done);
            }
        }
    }
