using System.Web.Mvc;
using System.Web.Security;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Portal.Models;

namespace Portal.Controllers
{
    public class AccountController : Controller
    {
        [AllowAnonymous]
        public ActionResult Login(string returnUrl)
        {
            ViewBag.ReturnUrl = returnUrl;
            return View();
        }

        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        public ActionResult Login(string UserName, string Password, string returnUrl)
        {
            var manager = new UserManager<User>(new UserStore<User>(new ApplicationDbContext()));
            var user = manager.Find(UserName, Password);
            if (user == null || !user.IsActive)
            {
                ModelState.AddModelError("", "Invalid user name or password.");
                ViewBag.ReturnUrl = returnUrl;
                return View();
            }
            FormsAuthentication.SetAuthCookie(user.UserName, false);
            return Url.IsLocalUrl(returnUrl) ? (ActionResult)Redirect(returnUrl) : RedirectToAction("Index", "Home");
        }

        public ActionResult LogOff()
        {
            FormsAuthentication.SignOut();
            return RedirectToAction("Login");
        }
    }
}
