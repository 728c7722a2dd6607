/*
 * Registers the Auth MVC area, so URLs of the form Auth/{controller}/{action}/{id} reach its
 * controllers, with action defaulting to Index and id optional.
 */
using System.Web.Mvc;

namespace Portal.Areas.Auth
{
    public class AuthAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get
            {
                return "Auth";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            context.MapRoute(
                "Auth_default",
                "Auth/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
