/*
 * Exposes subscription endpoints that, apart from ThankYou, return no subscription data. Add,
 * Index, Edit and Delete return 404. Unsubscripe and EditPrefrance return null, and subscripe
 * returns false as JSON.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using Models;
using DAL;
using Portal.Models;
using Portal.ViewModels;
using System.Data.Entity.Validation;
using Portal.Areas.Auth.ViewModels;

namespace Portal.Controllers
{
    public class SubscriptionController : Controller
    {
        Entity db = new Entity("Entity");
        readonly IUnitOfWork<Participate> _ParticipateunitOfWork = new UnitOfWork<Participate>(new Entity("Entity"));

        public ActionResult Add(string Id)
        {
            return HttpNotFound();
        }

        public ActionResult Index(string Id, string type, string pref)
        {
            return HttpNotFound();
        }

        [HttpPost]
        public ActionResult Index()
        {
            return HttpNotFound();
        }

        public ActionResult ThankYou()
        {
            return View();
        }

        public ActionResult Edit(string key, int Type)
        {
            return HttpNotFound();
        }


        public ActionResult Delete(string key, int Type)
        {
            return HttpNotFound();
        }


        [HttpPost]
        public JsonResult Unsubscripe(string key)
        {
            // MVC turns a null action result into an empty result, so the caller gets an empty
            // body.
            return null;
        }


        [HttpPost]
        public JsonResult EditPrefrance(string key, bool WrapUp, bool Reminder, bool Report, bool ReportNotice, bool isSubscribe)
        {
            return null;
        }

        /// <summary>
        /// Json uses the default deny-GET behaviour, so false reaches only non-GET callers; a GET
        /// request fails when the result executes.
        /// </summary>
        public JsonResult subscripe(Participate Address)
        {
            bool result = false;
            return Json(result);
        }
    }
}
