/*
 * Shows the Auth area's service status page by returning its default view, with no model passed.
 */
using System;
using System.Web.Mvc;
using Models;
using Portal.Models;

namespace Portal.Areas.Auth.Controllers
{
    public class ServiceStatusController : Controller
    {
        // GET: Auth/ServiceStatus
        public ActionResult Index()
        {
            return View();
        }
    }
}
