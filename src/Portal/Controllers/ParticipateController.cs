/*
 * Serves participant pages and data: a filtered, sorted JSON grid of participants, a detail page
 * with each streak type's latest streak, a partial listing a participant's meetings, and an Excel
 * download of all meetings. The export projects each meeting into an anonymous row and builds one
 * worksheet from that row type's properties by reflection. It then formats the sheet and streams
 * the saved package straight into the HTTP response, ending the request. Queries use either the
 * shared db context or per-entity unit-of-work wrappers, each created over its own Entity
 * instance.
 */
using DAL;
using Models;
using OfficeOpenXml;
using Portal.Helpers;
using Portal.UISC;
using Portal.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;

namespace Portal.Controllers
{
    /// <summary>
    /// All actions here require an authenticated user.
    /// </summary>
    [Authorize]
    public class ParticipateController : Controller
    {
        /// <summary>
        /// Each unit of work gets its own Entity context, so entities loaded through it are tracked
        /// apart from those loaded through db or the other wrappers.
        /// </summary>
        private readonly IUnitOfWork<Meeting> _unitOfWork = new UnitOfWork<Meeting>(new Entity("Entity"));
        private readonly IUnitOfWork<Participate> _ParticipateunitOfWork = new UnitOfWork<Participate>(new Entity("Entity"));
        private readonly IUnitOfWork<MeetingUser> _ParticipateMeetingunitOfWork = new UnitOfWork<MeetingUser>(new Entity("Entity"));
        private readonly IUnitOfWork<Streak> _StreakunitOfWork = new UnitOfWork<Streak>(new Entity("Entity"));
        private Entity db = new Entity("Entity");
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// A null criteria object is replaced with defaults. A filter is added only when its field
        /// is non-empty, and Contains becomes a substring match, so a name of "ann" with no email
        /// returns every participant whose name contains "ann".
        /// </summary>
        public JsonResult Search(ParticipateSC sc)
        {


            if (sc == null)
                sc = new ParticipateSC();

            var query = db.Participates.AsQueryable();

            if (!string.IsNullOrEmpty(sc._Name))
                query = query.Where(m => m.Name.Contains(sc._Name));

            if (!string.IsNullOrEmpty(sc._Email))
                query = query.Where(m => m.Email.Contains(sc._Email));

            // The column name is lower-cased before matching, so "Email" sorts by email, while any
            // name other than name or email, such as "date", sorts by Id; SortAsc picks the
            // direction.
            if (sc.SortAsc)
                switch (sc.SortColumn.ToLower())
                {
                    case "name":
                        query = query.OrderBy(m => m.Name);
                        break;
                    case "email":
                        query = query.OrderBy(m => m.Email);
                        break;
                    default:
                        query = query.OrderBy(m => m.Id);
                        break;
                }
            else
                switch (sc.SortColumn.ToLower())
                {
                    case "name":
                        query = query.OrderByDescending(m => m.Name);
                        break;
                    case "email":
                        query = query.OrderByDescending(m => m.Email);
                        break;

                    default:
                        query = query.OrderByDescending(m => m.Id);
                        break;
                }


            // The query is still unexecuted here; each row fetched through GridResult is mapped to
            // ParticipateModel.
            var result = new GridResult<Participate, ParticipateModel>(query, sc, o => new ParticipateModel(o));
            return new JsonNetResult().Return(result);


        }

        public ActionResult View(int id)
        {
            // An unknown id returns 404 before any streaks are loaded.
            var currentParticipate = _ParticipateunitOfWork.DoWork.Find(id);
            if (currentParticipate == null)
                return HttpNotFound();
            var query = _StreakunitOfWork.DoWork.List(c => c.ParticipateId == id).ToList();
            // Streaks are loaded into memory, grouped by TypeId, and only the newest by StreakDate
            // is kept per type. For example, type-1 streaks on days 1, 5 and 9 plus one type-2
            // streak yield two rows: the day-9 type-1 streak and the type-2 streak.
            var LastStreaks = query.GroupBy(item => item.TypeId).Select(c => c.OrderByDescending(x=> x.StreakDate).FirstOrDefault()).ToList();
            // Id, name and email go to the view through ViewBag; the model is the list of latest
            // streaks.
            ViewBag.ParticpantId = id;
            ViewBag.Name = currentParticipate.Name;
            ViewBag.Email = currentParticipate.Email;
            return View(LastStreaks);
        }
        public ActionResult ListParticipateMeeting(int id)
        {
            var Meetings = db.Meetings;
            var ParticipateMeetings = db.MeetingUsers.Where(c => c.ParticipateId == id);
            // Inner join on Meeting.Id = MeetingUser.MeetingId keeping only the meeting, so a
            // meeting appears once for each of the participant's MeetingUser rows that points at
            // it.
            var Result = Meetings.Join(ParticipateMeetings, meeting => meeting.Id, meetinguser => meetinguser.MeetingId, (meeting, meetinguser) => new { meeting, meetinguser }).Select(c => c.meeting).ToList();
            return PartialView("_Meeting", Result);
        }

        /// <summary>
        /// Writes the file directly to the response instead of returning an ActionResult.
        /// </summary>
        public void Export()
        {
            var managMeetings = new Portals.Models.ManageMeetings();
            int durationInMinutes = managMeetings.GetMeetingsDuration(196, Portals.Models.ExtensionMethods.DayOfLastWeek(DateTime.Today, DayOfWeek.Monday), Portals.Models.ExtensionMethods.DayOfLastWeek(DateTime.Today, DayOfWeek.Friday).AddDays(1));

            var meetings = _unitOfWork.DoWork.List();
            // Property order here sets the sheet's column order. Dates and times are pre-formatted
            // strings, so the DateTime column format in BuildGenericExcel does not apply to them.
            // Each count is a separate database query per meeting, and ParticipateMeetingCount
            // carries the meeting Id.
            var executionData = meetings.Select(meeting => new
            {
                Subject = meeting.Subject,
                StartDate = meeting.StartDate.Value.ToString("MM-dd-yyyy"),
                EndDate = meeting.EndDate.Value.ToString("MM-dd-yyyy"),
                StartTime = meeting.StartDate.Value.ToString("HH:mm"),
                EndTime = meeting.EndDate.Value.ToString("HH:mm"),
                timeZone = meeting.timeZone,
                organizer = meeting.Participate.Name,
                oEmail = meeting.Participate.Email,
                Status = meeting.Status,
                meetingType = meeting.MeetingType.Name,
                format = !String.IsNullOrEmpty(meeting.formId) ? "YES" : "NO",
                isSentWeeklyReminder = meeting.finalcamaginId == 1000 ? "SENT" : "NOT SENT",
                recurringFrequancy = meeting.RecurringFrequancy,
                maximum_attendance_Count = db.MeetingUsers.Where(c=> c.MeetingId == meeting.Id).Count(),
                efMeeting = GetPercentage((db.MeetingUsers.Where(c =>c.EffectiveMeetingAnswer== "Yes" && c.MeetingId == meeting.Id).Count()), db.MeetingUsers.Where(c => c.MeetingId == meeting.Id).Count()),
                completed_Count = GetPercentage(db.MeetingUsers.Where(c=> c.SubmitDate != null && c.MeetingId == meeting.Id).Count(), db.MeetingUsers.Where(c => c.MeetingId == meeting.Id).Count()),
                onTime =GetPercentage((db.MeetingUsers.Where(c => c.IsMeetingStartOnTimeAnswer=="Yes" && c.MeetingId == meeting.Id).Count()), db.MeetingUsers.Where(c => c.MeetingId == meeting.Id).Count()),
                MeetingOverAllScore = meeting.MeetingOverAllScore,
                ParticipateMeetingCount = meeting.Id
            });


            // The package is disposed when the using block exits, which still happens when
            // Response.End aborts the request.
            using (ExcelPackage package = new ExcelPackage())
            {
                BuildGenericExcel(package, executionData, "Meeting");
                WriteExcelResponse(package, "STRETCH MEETING - ALL");
            }
        }

        /// <summary>
        /// A zero count becomes 1, so a meeting with no attendees reports "0%" instead of dividing
        /// by zero. Decimal division and Math.Round's default round-half-to-even give 2 of 8 →
        /// "25%" and 1 of 8 → 12.5 → "12%".
        /// </summary>
        private string GetPercentage(int factor, int count)
        {
            count = count == 0 ? 1 : count;
            decimal division = (decimal)factor / count;
            return $"{Math.Round(division * 100, 0)}%";
        }

        /// <summary>
        /// Adds a worksheet named ReportName with property names as headers in row 1 and data from
        /// row 2. With gridCols, only the listed readable properties are copied through a
        /// DataTable; otherwise every public property is loaded.
        /// </summary>
        private ExcelPackage BuildGenericExcel<T>(ExcelPackage package, IEnumerable<T> query, string ReportName, List<string> gridCols = null)
            where T : class
        {
            var fileInfo = new System.IO.FileInfo(Server.MapPath("~/Content/" + ReportName.Replace(" ", "") + ".xlsx"));
            ExcelWorksheet worksheet = package.Workbook.Worksheets.Add(ReportName);
            var columnIndex = 1;
            if (gridCols != null && gridCols.Count > 0)
            {
                // Sorting by position in gridCols makes ["Email","Name"] put Email in column 1;
                // names that match no property are dropped.
                var Cols = typeof(T).GetProperties().Where(o => o.CanRead && gridCols.Contains(o.Name)).OrderBy(o => gridCols.IndexOf(o.Name)).ToArray();
                var dataTable = new System.Data.DataTable(typeof(T).Name);
                foreach (var col in Cols)
                {
                    worksheet.Cells[1, columnIndex].Value = col.Name;
                    if (col.PropertyType == typeof(DateTime) || col.PropertyType == typeof(DateTime?))
                        worksheet.Column(columnIndex).Style.Numberformat.Format = "mm-dd-yyyy HH:mm";
                    dataTable.Columns.Add(col.Name);
                    columnIndex++;
                }

                foreach (var item in query.ToList())
                {
                    Object[] values = new Object[Cols.Length];
                    for (int i = 0; i < Cols.Length; i++)
                    {
                        values[i] = Cols[i].GetValue(item, null);
                    }
                    dataTable.Rows.Add(values);
                }
                // false stops the DataTable's column names from being written again, since row 1
                // already has the headers.
                worksheet.Cells[2, 1].LoadFromDataTable(dataTable, false);
            }

            else
            {
                PropertyInfo[] cols_prop = typeof(T).GetProperties();
                foreach (var col in cols_prop)
                {
                    if (col.CanRead)
                        worksheet.Cells[1, columnIndex].Value = col.Name;

                    if (col.PropertyType == typeof(DateTime) || col.PropertyType == typeof(DateTime?))
                        worksheet.Column(columnIndex).Style.Numberformat.Format = "mm-dd-yyyy HH:mm";
                    columnIndex++;
                }
                // This overload writes no header row, leaving the row-1 headers written above
                // intact.
                worksheet.Cells[2, 1].LoadFromCollection(query);
            }

            var dataColCount = worksheet.Dimension.Columns;
            // Formatting runs after the data is loaded so AutoFitColumns sizes columns to the
            // actual values.
            FormatExcelFile(worksheet);

            return package;
        }

        /// <summary>
        /// Clears any buffered output and headers, sends the saved workbook as an attachment, then
        /// Response.End stops the request, so no code after this call in the action runs normally.
        /// </summary>
        private void WriteExcelResponse(ExcelPackage package, string filename)
        {
            using (var memoryStream = new System.IO.MemoryStream())
            {
                Response.Clear();
                Response.ClearHeaders();
                Response.ClearContent();
                Response.AddHeader("Content-Type", "application/Excel");
                Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                // The name is quoted because it may contain spaces; "STRETCH MEETING - ALL" is
                // downloaded as "STRETCH MEETING - ALL.xlsx".
                Response.AddHeader("content-disposition", "attachment; filename=\"" + filename + ".xlsx\"");
                package.SaveAs(memoryStream);
                memoryStream.WriteTo(Response.OutputStream);
                Response.Flush();
                Response.End();
            }
        }

        private void WriteExcelResponse(ExcelPackage package, string filename, bool zip)
        {
            using (var memoryStream = new MemoryStream())
            {
                Response.Clear();
                Response.ClearHeaders();
                Response.ClearContent();
                Response.AddHeader("Content-Type", "application/Excel");
                Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                Response.AddHeader("content-disposition", "attachment; filename=\"" + filename + ".xlsx\"");
                package.SaveAs(memoryStream);
                memoryStream.WriteTo(Response.OutputStream);
                Response.Flush();
                Response.End();
            }
        }

        /// <summary>
        /// Auto-fits column widths, centres every cell horizontally and vertically, and bolds the
        /// header row.
        /// </summary>
        private void FormatExcelFile(ExcelWorksheet excelWorksheet)
        {
            excelWorksheet.Cells.AutoFitColumns();
            excelWorksheet.Cells.Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            excelWorksheet.Cells.Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Center;
            excelWorksheet.Row(1).Style.Font.Bold = true;
        }

        public ActionResult ViewMeeting(int id)
        {
            // Sends the browser to the Meeting controller's View action with the same id.
            return RedirectToAction("View", "Meeting", new { id = id });
        }

    }
}
