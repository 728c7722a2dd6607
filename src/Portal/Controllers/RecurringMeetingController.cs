/*
 * Provides the recurring-meeting CRUD routes: each GET action renders the view named after it, and
 * each POST action redirects to Index, re-rendering its own view if that throws. It also creates
 * unit-of-work wrappers for meetings, participants, meeting users and streaks.
 */
using DAL;
using Models;
using System;
using System.Data.Entity;
using System.Web.Mvc;

namespace Portal.Controllers
{
    public class RecurringMeetingController : Controller
    {
        /// <summary>
        /// Each wrapper builds its own Entity context when the controller is created, and MVC
        /// creates a controller for each request, so these contexts last one request.
        /// </summary>
        private readonly IUnitOfWork<Meeting> _unitOfWork = new UnitOfWork<Meeting>(new Entity("Entity"));
        private readonly IUnitOfWork<Participate> _ParticipateunitOfWork = new UnitOfWork<Participate>(new Entity("Entity"));
        private readonly IUnitOfWork<MeetingUser> _ParticipateMeetingunitOfWork = new UnitOfWork<MeetingUser>(new Entity("Entity"));
        private readonly IUnitOfWork<Streak> _StreakunitOfWork = new UnitOfWork<Streak>(new Entity("Entity"));
        // GET: RecurringMeeting
        public ActionResult Index()
        {
            return View();
        }

        // GET: RecurringMeeting/Details/5
        public ActionResult Details(int id)
        {
            return View();
        }

        // GET: RecurringMeeting/Create
        public ActionResult Create()
        {
            return View();
        }

        // POST: RecurringMeeting/Create
        [HttpPost]
        public ActionResult Create(FormCollection collection)
        {
            // Any exception in the try block falls through to the catch, which shows the Create
            // form again.
            try
            {
                return RedirectToAction("Index");
            }
            catch
            {
                return View();
            }
        }

        // GET: RecurringMeeting/Edit/5
        public ActionResult Edit(int id)
        {
            return View();
        }

        // POST: RecurringMeeting/Edit/5
        [HttpPost]
        public ActionResult Edit(int id, FormCollection collection)
        {
            try
            {
                return RedirectToAction("Index");
            }
            catch
            {
                return View();
            }
        }

        // GET: RecurringMeeting/Delete/5
        public ActionResult Delete(int id)
        {
            return View();
        }

        // POST: RecurringMeeting/Delete/5
        [HttpPost]
        public ActionResult Delete(int id, FormCollection collection)
        {
            try
            {
                return RedirectToAction("Index");
            }
            catch
            {
                return View();
            }
        }
    }
}
