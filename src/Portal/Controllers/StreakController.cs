/*
 * Loads the streak rows for one fixed participant id, keeps the most recent streak of each type,
 * and renders the Index view without a model. A small Pet type holding a name and a fractional age
 * sits alongside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using DAL;
using Models;
using Newtonsoft.Json;
using Portal.Models;
using Portal.ViewModels;

namespace Portal.Controllers
{
    public class StreakController : Controller
    {
        readonly IUnitOfWork<MeetingUser> _ParticipateMeetingunitOfWork = new UnitOfWork<MeetingUser>(new Entity("Entity"));
        readonly IUnitOfWork<Streak> _StreakunitOfWork = new UnitOfWork<Streak>(new Entity("Entity"));
        public ActionResult Index()
        {
            var ParticiapteStreak = _StreakunitOfWork.DoWork.List(c => c.ParticipateId.Value == 116).ToList();
                 
            // Groups by TypeId and takes each group's latest StreakDate, so three streaks of two
            // types give two rows.
            var streakrunning = ParticiapteStreak.GroupBy(item => item.TypeId).Select(c => c.OrderByDescending(x => x.StreakDate).FirstOrDefault()).ToList();
            return View();
        }
    }

    internal class Pet
    {
        public string Name { get; set; }

        public double Age { get; set; }
    }
}
